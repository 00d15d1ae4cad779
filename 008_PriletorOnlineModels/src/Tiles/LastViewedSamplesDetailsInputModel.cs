/*
 * Sample page input plus a user id and a cap on samples.
 */
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Tiles
{
    public class LastViewedSamplesDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// Starts at the configured last-viewed limit unless the caller overrides it.
        /// </summary>
        public int MaxSamples { get; set; } = ConfigurationConstants.LastViewedObjectsLimit;
    }
}
