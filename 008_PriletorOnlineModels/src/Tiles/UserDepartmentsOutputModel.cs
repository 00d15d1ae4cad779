/*
 * One department name, serialized under the JSON key department.
 */
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class UserDepartmentsOutputModel
    {
        [JsonProperty("department")]
        public string Department { get; set; }
    }
}
