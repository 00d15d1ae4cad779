/*
 * Two input shapes for the out-of-specification tile: the base holds violation dates with no JSON
 * names or checks, and the over-period subclass overrides them to bind from and to with Required
 * and Range.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Samples Out Of Specification Input Model
    /// </summary>
    public class SamplesOutOfSpecificationInputModel : ITileParamWithUserId
    {
        /// <summary>
        /// Virtual so that the subclass can attach JSON and validation attributes to its overrides;
        /// bound through the base type, these keep the names ViolDateFrom and ViolDateTo.
        /// </summary>
        public virtual DateTime ViolDateFrom { get; set; }

        public virtual DateTime ViolDateTo { get; set; }

        public int UserId { get; set; }
    }

    /// <summary>
    /// Samples Out Of Specification Input Model based on From/To range
    /// </summary>
    public class SamplesOutOfSpecificationOverPeriodInputModel : SamplesOutOfSpecificationInputModel
    {
        /// <summary>
        /// A missing from leaves DateTime.MinValue, which the 1/1/1970 lower bound rejects.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public override DateTime ViolDateFrom { get; set; }

        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public override DateTime ViolDateTo { get; set; }
    }
}
