using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// SAMPLES COMPLETED: By LocCode
    /// This tile is same as 'SAMPLES COMPLETED' when user does not supply DEPT# or setting 'samples_complete_state' is not defined
    /// </summary>
    public class SamplesCompletedByLocCodeInputModel : ITileParamWithUserId
    {
        /// <summary>
        /// Inclusive bounds; an omitted "from" stays DateTime.MinValue and fails validation.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangeOnFrom { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangeOnTo { get; set; }

        /// <summary>
        /// Hours as a float, so fractional offsets such as 5.5 are accepted.
        /// </summary>
        [JsonProperty("offset")]
        public float OffsetHour { get; set; }

        /// <summary>
        /// Free string with no validation; "day" is used when "granularity" is omitted.
        /// </summary>
        [JsonProperty("granularity")]
        public string Granularity { get; set; } = "day"; //hour, day, month

        /// <summary>
        /// Optional location code filter.
        /// </summary>
        [JsonProperty("loccode")]
        public string LocCode { get; set; }

        /// <summary>
        /// Has no JSON name, so it is left at its default when bound from the request body.
        /// </summary>
        public DateTime RetainDate { get; set; }

        public int UserId { get; set; }
    }
}
