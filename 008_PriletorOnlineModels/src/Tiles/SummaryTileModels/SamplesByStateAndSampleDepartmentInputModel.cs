/*
 * Summary input for samples by state and sample department: department, a skipDepartmentFilter
 * flag, RetainDate and UserId; the details variant adds a SamplePageEngine base and required
 * statuses.
 */
using System;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.Tiles.SummaryTileModels;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles.SummaryTileModels
{
    public class SamplesByStateAndSampleDepartmentInputModel : ITileParamWithUserId
    {
        [JsonProperty("department")]
        public string Department { get; set; }

        [JsonProperty("skipDepartmentFilter")]
        public bool SkipDepartmentFilter { get; set; }

        public DateTime RetainDate { get; set; }

        public int UserId { get; set; }
    }
}
