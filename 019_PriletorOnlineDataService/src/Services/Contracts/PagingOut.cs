/*
 * Page result: Offset and Limit repeat the request's Skip and Take. Count is the number of items
 * on this page and TotalCount counts every matching row.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Priletor.Online.Data.Service.Services.Contracts
{
    [DataContract]
    public class PagingOut
    {
        [DataMember]
        public int Limit { get; set; }

        [DataMember]
        public int Offset { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public IEnumerable<AggregationJobModel> PageItems { get; set; }
    }
}
