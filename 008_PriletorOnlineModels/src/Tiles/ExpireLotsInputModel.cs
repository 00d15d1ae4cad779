/*
 * Request for expiring lots: a shelf-life window read from JSON from and to, each checked by
 * Required and Range attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class ExpireLotsInputModel
    {
        /// <summary>
        /// If from is absent, the value stays DateTime.MinValue (year 1), which fails the 1/1/1970
        /// lower bound, so validation rejects the request.
        /// </summary>
        [Required]
        [JsonProperty("from")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ShelfLifeFrom { get; set; }

        /// <summary>
        /// Checked on its own against the same bounds; nothing here compares it with ShelfLifeFrom.
        /// </summary>
        [Required]
        [JsonProperty("to")]
        [Range(typeof(DateTime), "1/1/1970", "1/1/2100",
        ErrorMessage = "Value for {0} must be between {1} and {2}")]
        public DateTime ShelfLifeTo { get; set; }
    }
}
