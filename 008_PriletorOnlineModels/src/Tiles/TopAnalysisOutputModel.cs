/*
 * One ranked analysis row: the count, the analysis code as code, and the analysis name as name.
 */
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class TopAnalysisOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        [JsonProperty("code")]
        public string ACODE { get; set; }

        [JsonProperty("name")]
        public string ANAME { get; set; }
    }
}
