/*
 * Input for top location codes by completed samples: a change date window, the user id, and a Top
 * count defaulting to 10.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 10 Location Codes by Completed Samples Input Model
    /// </summary>
    public class TopLocationCodesByCompletedSamplesInputModel : ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// Both bounds are checked separately against 1/1/1970 to 1/1/2100, and a missing value
        /// stays DateTime.MinValue and fails.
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

        /// <summary>
        /// Has no JsonProperty, so it stays 10 unless a JSON key matching Top is sent.
        /// </summary>
        public int Top { get; set; } = 10;
    }
}
