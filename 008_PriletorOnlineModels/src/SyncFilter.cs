using System;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Represent a filter for data used in sync process
    /// </summary>
    public class SyncFilter
    {
        /// <summary>
        /// Only records modified after this time are selected; null means no lower bound.
        /// </summary>
        public DateTime? Modified { get; set; }
    }
}
