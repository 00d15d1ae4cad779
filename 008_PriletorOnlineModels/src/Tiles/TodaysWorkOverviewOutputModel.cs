/*
 * One status with its count in the overview tile, written as JSON name and count.
 */
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class TodaysWorkOverviewOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        [JsonProperty("name")]
        public string Status { get; set; }
    }
}
