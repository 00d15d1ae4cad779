/*
 * One row of the job listing sent to clients. It flattens a MonitoringData row and its
 * AggregationJob, and AggregationManager marks the dates as UTC when it builds it.
 */
using System;
using System.Runtime.Serialization;

namespace Priletor.Online.Data.Service.Services.Contracts
{
    [DataContract]
    public class AggregationJobModel
    {
        /// <summary>
        /// The job's id, which ForceStart accepts together with DatabaseName.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string InternalName { get; set; }

        [DataMember]
        public string UserFriendlyName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Nullable dates stay null when the stored column is empty.
        /// </summary>
        [DataMember]
        public DateTime? LastUpdate { get; set; }

        [DataMember]
        public int JobStatusId { get; set; }

        [DataMember]
        public DateTime StartJob { get; set; }

        [DataMember]
        public DateTime? EndJob { get; set; }

        [DataMember]
        public int? Duration { get; set; }

        [DataMember]
        public DateTime? NextStart { get; set; }

        [DataMember]
        public int RunInterval { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
