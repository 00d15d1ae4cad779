/*
 * Completed and queued counts; without JsonProperty they serialize under their property names.
 */
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.Models.Tiles
{
    public class TodaysWorkQueuedVsCompletedOutputModel
    {
        public int CompletedCount { get; set; }

        public int QueuedCount { get; set; }
    }
}
