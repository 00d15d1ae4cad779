/*
 * Count of completed samples for one point in time; its date getter cuts to the hour in the same
 * way as the by-location output model.
 */
using System;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class SamplesCompletedOutputModel
    {
        private DateTime dateResult;

        [JsonProperty("date")]
        public DateTime DateResult
        {
            // For example, a stored 09:59:59 reads back as 09:00:00.
            get { return dateResult.Date.AddHours(dateResult.Hour); }
            set { dateResult = value; }
        }

        [JsonProperty("count")]
        public int CountResult { get; set; }
    }
}
