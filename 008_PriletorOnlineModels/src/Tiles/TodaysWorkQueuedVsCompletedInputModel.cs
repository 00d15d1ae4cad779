/*
 * Input for the queued-versus-completed tile: the user id and a change date window; its details
 * counterpart adds a SamplePageEngine base and a remain flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// TODAY'S WORK:  Queued vs Completed Input Model
    /// </summary>
    public class TodaysWorkQueuedVsCompletedInputModel : ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// A missing from or to leaves DateTime.MinValue, which fails the 1/1/1970 lower bound, so
        /// validation rejects the request.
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
    }
}
