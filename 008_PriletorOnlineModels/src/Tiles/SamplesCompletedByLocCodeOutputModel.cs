/*
 * One completed-samples count per point in time; the DateResult getter returns the stored value
 * cut to the whole hour.
 */
using System;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// SAMPLES COMPLETED: Output Model
    /// </summary>
    public class SamplesCompletedByLocCodeOutputModel
    {
        private DateTime dateResult;

        [JsonProperty("date")]
        public DateTime DateResult
        {
            // Keeps the date and the hour and drops minutes and seconds, so a stored 14:37:12
            // reads back as 14:00:00 on the same day.
            get { return dateResult.Date.AddHours(dateResult.Hour); }
            set { dateResult = value; }
        }

        [JsonProperty("count")]
        public int CountResult { get; set; }
    }
}
