/*
 * Details input for the top analyses tile: a submit date window, one analysis code and the
 * required analyses list, on a SamplePageEngine base with the user id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 10 Analyses Details Input Model
    /// </summary>
    public class TopAnalysisDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        /// <summary>
        /// A missing from stays DateTime.MinValue and fails the 1/1/1970 lower bound.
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

        /// <summary>
        /// Optional single code read from analysis; it has no Required, so it may be null.
        /// </summary>
        [JsonProperty("analysis")]
        public string ACode { get; set; }

        /// <summary>
        /// Required fails only for null, and the initializer supplies an empty array when analyses
        /// is omitted, so an omitted list still validates.
        /// </summary>
        [Required]
        [JsonProperty("analyses")]
        public string[] Analyses { get; set; } = new string[0];

        public int UserId { get; set; }
    }
}
