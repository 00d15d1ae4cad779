/*
 * Details input for top location codes: the user id, a submit date window, one location code and
 * the required list of codes, on a SamplePageEngine base.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 10 Location Codes Details Input Model
    /// </summary>
    public class TopLocationCodesDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// A missing from leaves DateTime.MinValue, which fails the 1/1/1970 lower bound.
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
        /// Optional single code from JSON loccode; it may be null.
        /// </summary>
        [JsonProperty("loccode")]
        public string LocationCode { get; set; }

        /// <summary>
        /// Read from locCodes; an empty array passes Required, and only an explicit null fails.
        /// </summary>
        [Required]
        [JsonProperty("locCodes")]
        public string[] LocationCodes { get; set; } = new string[0];
    }
}
