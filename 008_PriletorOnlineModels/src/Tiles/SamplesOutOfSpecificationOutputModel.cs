using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Samples Out Of Specification Output Model
    /// </summary>
    public class SamplesOutOfSpecificationOutputModel
    {
        /// <summary>
        /// Carries a single count with no label.
        /// </summary>
        [JsonProperty("count")]
        public int CountResult { get; set; }
    }
}
