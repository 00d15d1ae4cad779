/*
 * Details input for top viewed samples: a SamplePageEngine base, the user id and a MaxSamples cap.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 15 Viewed Samples Details Input Model
    /// </summary>
    public class TopViewedSamplesDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// Starts at ConfigurationConstants.TopViewedObjectsLimit, and a JSON key matching
        /// MaxSamples overrides it.
        /// </summary>
        public int MaxSamples { get; set; } = ConfigurationConstants.TopViewedObjectsLimit;
    }
}
