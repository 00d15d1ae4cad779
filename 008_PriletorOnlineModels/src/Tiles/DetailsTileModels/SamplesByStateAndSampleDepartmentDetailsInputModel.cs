/*
 * Details input for samples by state and sample department: required statuses, a department with a
 * skip flag, RetainDate and UserId, on a SamplePageEngine base.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles.DetailsTileModels
{
    public class SamplesByStateAndSampleDepartmentDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        /// <summary>
        /// Required fails only when statuses is null; an empty array still passes validation.
        /// </summary>
        [Required]
        [JsonProperty("statuses")]
        public string[] Statuses { get; set; }

        [JsonProperty("department")]
        public string Department { get; set; }

        [JsonProperty("skipDepartmentFilter")]
        public bool SkipDepartmentFilter { get; set; }

        /// <summary>
        /// Without JsonProperty, RetainDate and UserId bind under their own property names.
        /// </summary>
        public DateTime RetainDate { get; set; }

        public int UserId { get; set; }
    }
}
