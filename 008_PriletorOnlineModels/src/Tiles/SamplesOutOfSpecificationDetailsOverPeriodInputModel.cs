/*
 * Overrides both violation dates to require them, bind them to the JSON names "from" and "to", and
 * limit them to 1970 through 2100.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class SamplesOutOfSpecificationDetailsOverPeriodInputModel : SamplesOutOfSpecificationDetailsInputModel
    {
        /// <summary>
        /// The attributes sit on the override, so these rules apply to this type and not to its
        /// base.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public override DateTime ViolDateFrom { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100", ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public override DateTime ViolDateTo { get; set; }
    }
}
