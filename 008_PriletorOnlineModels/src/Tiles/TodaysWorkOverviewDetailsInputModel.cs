/*
 * Sample page input with a user id, a validated change-date window and required statuses.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class TodaysWorkOverviewDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }

        [Required]
        [JsonProperty("from")]
        [Range(typeof (DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnFrom { get; set; }

        /// <summary>
        /// Follows the same JSON naming and range rules as ChangedOnFrom.
        /// </summary>
        [Required]
        [JsonProperty("to")]
        [Range(typeof (DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnTo { get; set; }

        /// <summary>
        /// Statuses has no initializer, so an omitted list is null and fails Required, while an
        /// empty array passes.
        /// </summary>
        [Required]
        [JsonProperty("statuses")]
        public string[] Statuses { get; set; }
    }
}
