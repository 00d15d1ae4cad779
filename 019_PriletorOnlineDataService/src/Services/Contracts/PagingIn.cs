/*
 * Paging request: skip Skip matching rows, then return up to Take rows. SortField is a sort-field
 * title; unknown titles fall back to name order. Filter may be null.
 */
using Priletor.Online.Common.Enums;
using System.Runtime.Serialization;

namespace Priletor.Online.Data.Service.Services.Contracts
{
    [DataContract]
    public class PagingIn
    {
        [DataMember]
        public int Take { get; set; }

        [DataMember]
        public int Skip { get; set; }

        [DataMember]
        public string SortField { get; set; }

        [DataMember]
        public SortOrder SortOrder { get; set; }

        [DataMember]
        public AggregationJobFilter Filter { get; set; }
    }
}
