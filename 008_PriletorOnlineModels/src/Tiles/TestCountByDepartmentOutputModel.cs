/*
 * Test count for one department, with Department serialized as name and TestCount as count.
 */
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class TestCountByDepartmentOutputModel
    {
        [JsonProperty("name")]
        public string Department { get; set; }

        [JsonProperty("count")]
        public int TestCount { get; set; }
    }
}
