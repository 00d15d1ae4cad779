/*
 * Sample page input narrowed by required statuses, a retain date and a user id.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class SamplesByStateDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        [Required]
        [JsonProperty("statuses")]
        public string[] Statuses { get; set; }
        
        /// <summary>
        /// RetainDate is non-nullable, so omitting it yields DateTime.MinValue.
        /// </summary>
        public DateTime RetainDate { get; set; }
        public int UserId { get; set; }
    }
}
