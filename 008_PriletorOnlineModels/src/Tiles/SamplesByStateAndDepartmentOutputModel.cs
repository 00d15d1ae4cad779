/*
 * One count per status, written as JSON count and name, with the Status property serialized under
 * name.
 */
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class SamplesByStateAndDepartmentOutputModel
    {
        [JsonProperty("count")]
        public int CountResult { get; set; }

        [JsonProperty("name")]
        public string Status { get; set; }
    }
}
