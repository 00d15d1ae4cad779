using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 10 Location Codes by Completed Samples Output Model
    /// </summary>
    public class TopLocationCodesByCompletedSamplesOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        /// <summary>
        /// LOCCODE and LOCNAME are serialized as "code" and "name", like the analysis output.
        /// </summary>
        [JsonProperty("code")]
        public string LOCCODE { get; set; }

        [JsonProperty("name")]
        public string LOCNAME { get; set; }
    }
}
