/*
 * Input for the samples-by-state-and-department tile: department is read from JSON department,
 * while RetainDate and UserId bind under their own names.
 */
using System;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class SamplesByStateAndDepartmentInputModel : ITileParamWithUserId
    {
        [JsonProperty("department")]
        public string Department { get; set; }

        public DateTime RetainDate { get; set; }

        public int UserId { get; set; }
    }
}
