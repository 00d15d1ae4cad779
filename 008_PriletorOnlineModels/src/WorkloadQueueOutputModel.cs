using System.Collections.Generic;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models
{
    /// <summary>
    /// One row of a workload queue page (samples or analyses), keyed by field name. Dates read in
    /// the database's time zone are turned into UTC with the connection's offset in minutes.
    /// </summary>
    public class WorkloadQueueOutputModel : Dictionary<string, object>
    {
        public WorkloadQueueOutputModel(IDictionary<string, object> properties, int timeZoneInMinutes)
            : base(properties.Normalize(timeZoneInMinutes))
        {
        }
    }
}
