/*
 * Count of samples in one state: CountResult serializes as count and CurrentState as name, the
 * same JSON shape as the department variant.
 */
using Priletor.Online.Models.Tiles;
using Priletor.Online.Common.Enums;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Samples By State Output Model
    /// </summary>
    public class SamplesByStateOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        [JsonProperty("name")]
        public string CurrentState { get; set; }
    }
}
