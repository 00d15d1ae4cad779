/*
 * Waiting-approval counts per department: each output row holds an hour-cut date, a count and a
 * department hidden from JSON, and a group object pairs one department name with its list of rows.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// INCOMPLETE: Queued but in Some Department - output model
    /// </summary>
    public class SamplesWaitingApprovalByDepartmentOutputModel
    {
        [JsonProperty("date")]
        public DateTime DateResult
        {
            // Returns the backing field cut to the whole hour, so 08:45:30 becomes 08:00:00 on the
            // same date.
            get { return dateResult.Date.AddHours(dateResult.Hour); }
            set { dateResult = value; }
        }
        private DateTime dateResult;

        [JsonProperty("count")]
        public int CountResult { get; set; }

        /// <summary>
        /// JsonIgnore keeps the department out of each row's JSON; the group class exposes it once
        /// under its own department key.
        /// </summary>
        [JsonIgnore]
        public string Department { get; set; }
    }

    /// <summary>
    /// Represents a group of some output
    /// </summary>
    public class SamplesWaitingApprovalByDepartmentGroup
    {
        [JsonProperty("department")]
        public string Department { get; set; }

        [JsonProperty("values")]
        public List<SamplesWaitingApprovalByDepartmentOutputModel> Values { get; set; }
    }
}
