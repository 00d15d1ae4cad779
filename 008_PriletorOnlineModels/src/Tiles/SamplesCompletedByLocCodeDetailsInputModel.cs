/*
 * Sample page input with a user id, a retain date, a location code and a validated change-date
 * window.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class SamplesCompletedByLocCodeDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }
        public DateTime RetainDate { get; set; }

        /// <summary>
        /// Gets or sets the Location Code.
        /// </summary>
        /// <value>
        /// The Location Code.
        /// </value>
        [JsonProperty("loccode")]
        public string LocationCode { get; set; }

        /// <summary>
        /// A missing "from" leaves DateTime.MinValue, which passes Required on this value type but
        /// fails the inclusive 1970 to 2100 Range check.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof (DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnFrom { get; set; }

        /// <summary>
        /// Validated the same way as ChangedOnFrom, under the JSON name "to".
        /// </summary>
        [Required]
        [JsonProperty("to")]
        [Range(typeof (DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ChangedOnTo { get; set; }
    }
}
