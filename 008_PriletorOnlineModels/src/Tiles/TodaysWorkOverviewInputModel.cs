/*
 * Input for the today's work overview tile: a change date window from JSON from and to, plus the
 * user id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class TodaysWorkOverviewInputModel : ITileParamWithUserId
    {
        /// <summary>
        /// Each bound is checked alone against 1/1/1970 to 1/1/2100, and a missing value stays
        /// DateTime.MinValue and fails; the two bounds are never compared with each other.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnFrom { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnTo { get; set; }

        public int UserId { get; set; }
    }
}
