/*
 * Sample page input narrowed by required statuses, an optional department, a retain date and a
 * user id.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class SamplesByStateAndDepartmentDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        /// <summary>
        /// Required rejects null, but an empty array passes.
        /// </summary>
        [Required]
        [JsonProperty("statuses")]
        public string[] Statuses { get; set; }
        
        [JsonProperty("department")]
        public string Department { get; set; }

        public DateTime RetainDate { get; set; }
        public int UserId { get; set; }
    }
}
