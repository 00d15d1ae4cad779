/*
 * One ranked location row, giving the count, the location code as code and the location name as
 * name.
 */
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Top 10 Location Codes Output Model
    /// </summary>
    public class TopLocationCodesOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        [JsonProperty("code")]
        public string LOCCODE { get; set; }

        [JsonProperty("name")]
        public string LOCNAME { get; set; }
    }
}
