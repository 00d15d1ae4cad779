/*
 * Count for one sample state in the summary tile, serialized as count and name, the same JSON
 * shape as SamplesByStateOutputModel.
 */
using Priletor.Online.Models.Tiles.SummaryTileModels;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles.SummaryTileModels
{
    public class SamplesByStateAndSampleDepartmentOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        [JsonProperty("name")]
        public string CurrentState { get; set; }
    }
}
