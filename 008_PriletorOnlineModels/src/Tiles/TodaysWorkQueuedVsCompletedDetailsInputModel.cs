using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// TODAY'S WORK: Queued vs Completed Details Input Model
    /// </summary>
    public class TodaysWorkQueuedVsCompletedDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        /// <summary>
        /// Not bound from JSON, so a request body cannot set it.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Range bounds are inclusive; an omitted "from" stays DateTime.MinValue and fails the
        /// range check.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnFrom { get; set; }

        /// <summary>
        /// Not checked against ChangedOnFrom here, so a reversed range passes validation.
        /// </summary>
        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnTo { get; set; }

        /// <summary>
        /// If true then include samples that marked as 'Remain'
        /// </summary>
        [JsonProperty("remain")]
        public bool Remain { get; set; }
    }
}
