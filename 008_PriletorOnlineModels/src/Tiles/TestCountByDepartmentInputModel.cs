/*
 * Input for test counts per department over a from-to date window, with an optional department
 * list and the caller's user id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class TestCountByDepartmentInputModel : ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// A missing from leaves DateTime.MinValue, which fails the 1/1/1970 lower bound.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime FromDate { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Defaults to an empty array when departments is omitted, so it can be enumerated without
        /// a null check unless the JSON sends null.
        /// </summary>
        [JsonProperty("departments")]
        public string[] Departments { get; set; } = new string[0];
    }
}
