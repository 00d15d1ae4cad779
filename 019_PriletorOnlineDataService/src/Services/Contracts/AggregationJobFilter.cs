/*
 * Carries the optional search criteria for the job listing. ApplyFilter ignores null or empty
 * members. String members match as case-insensitive substrings and JobStatusId must match exactly.
 * Range members give inclusive From/To bounds, and either bound may be left null to leave that
 * side open.
 */
using Priletor.Online.Common.Utils;
using System;
using System.Runtime.Serialization;

namespace Priletor.Online.Data.Service.Services.Contracts
{
    public class AggregationJobFilter
    {
        [DataMember]
        public string UserFriendlyName { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string DatabaseName { get; set; }
        [DataMember]
        public Range<DateTime?> LastUpdate { get; set; }
        [DataMember]
        public int? JobStatusId { get; set; }
        [DataMember]
        public Range<DateTime?> StartJob { get; set; }
        [DataMember]
        public Range<DateTime?> EndJob { get; set; }
        [DataMember]
        public Range<int?> Duration { get; set; }
        [DataMember]
        public Range<DateTime?> NextStart { get; set; }
        [DataMember]
        public Range<int?> RunInterval { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
