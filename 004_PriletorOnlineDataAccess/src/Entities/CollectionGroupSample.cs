using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A sample's place in a collection group. Mapped to CIM_CollectionGroupSamples by
    /// CollectionGroupSampleConfiguration.
    /// </summary>
    public class CollectionGroupSample
    {
        public long CollectionGroupId { get; set; }
        public string SampNo { get; set; }
        public int SampOrder { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
        public string Report { get; set; }
        public int CollectionStatus { get; set; }

        // Foreign keys
        public virtual CollectionGroup CollectionGroup { get; set; }
        public virtual Sample Sample { get; set; }
    }
}
