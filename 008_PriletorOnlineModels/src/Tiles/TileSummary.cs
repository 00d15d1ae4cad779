using System.Collections.Generic;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// WebAPI tile with just one property - result
    /// </summary>
    public class TileSummary : ITileSummary
    {
        /// <summary>
        /// Untyped items, so any tile's output rows can be carried here.
        /// </summary>
        [JsonProperty("result")]
        public IEnumerable<object> Result { get; set; }
    }
}
