using System;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Represent a log entry for sample.
    /// </summary>
    public class SampleLogModel
    {
        /// <summary>
        /// Log entry recording which state a sample moved into and when.
        /// </summary>
        public int Id { get; set; }

        public string SampleId { get; set; }

        public string CurrentState { get; set; }

        public DateTime ChangedOn { get; set; }
    }
}
