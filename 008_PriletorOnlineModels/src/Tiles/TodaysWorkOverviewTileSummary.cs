/*
 * Like TileSummary but with an extra total; Result holds untyped objects, so any row type can be
 * sent.
 */
using System.Collections.Generic;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class TodaysWorkOverviewTileSummary : ITileSummary
    {
        [JsonProperty("result")]
        public IEnumerable<object> Result { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
