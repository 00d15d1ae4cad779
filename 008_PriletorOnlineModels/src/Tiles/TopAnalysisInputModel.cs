/*
 * Input for the top analyses tile: a submit date window bound from from and to with range checks,
 * the user id, and a Top count that defaults to 10.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 10 Analyses Input Model
    /// </summary>
    public class TopAnalysisInputModel : ITileParamWithUserId
    {
        /// <summary>
        /// A missing from stays DateTime.MinValue, which is below the 1/1/1970 lower bound.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime SUBDATEFrom { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime SUBDATETo { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Has no JsonProperty, so only a JSON key matching Top changes the default of 10.
        /// </summary>
        public int Top { get; set; } = 10;
    }
}
