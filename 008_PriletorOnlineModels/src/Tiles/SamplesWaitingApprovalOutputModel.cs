/*
 * One waiting-approval count per date; unlike the by-department model, DateResult is returned as
 * stored, not cut to the hour.
 */
using System;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class SamplesWaitingApprovalOutputModel
    {
        [JsonProperty("date")]
        public DateTime DateResult { get; set; }

        [JsonProperty("count")]
        public int CountResult { get; set; }
    }
}
