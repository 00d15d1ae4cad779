/*
 * Sample page input with a user id, a required date window and a department list, each bound to a
 * JSON name.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class TestCountByDepartmentDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }
        /// <summary>
        /// Both dates are range-checked inclusively, and missing ones default to DateTime.MinValue
        /// and fail.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof (DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime FromDate { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof (DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Initialized empty, so only an explicit JSON null fails Required.
        /// </summary>
        [Required]
        [JsonProperty("departments")]
        public string[] Departments { get; set; } = new string[0];
    }
}
