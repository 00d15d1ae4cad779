/*
 * Output row for one expiring lot, serialized with the JSON keys id, name and shelfLife, where
 * shelfLife carries the lot's DateTime.
 */
using System;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// For 'Custom Tests' tile group
    /// </summary>
    public class ExpireLotsOutputModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("shelfLife")]
        public DateTime ShelfLife { get; set; }
    }
}
