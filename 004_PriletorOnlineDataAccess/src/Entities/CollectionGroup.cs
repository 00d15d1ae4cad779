using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A named group of samples collected together, optionally owned by one user. Mapped to
    /// CIM_CollectionGroups by CollectionGroupConfiguration.
    /// </summary>
    public class CollectionGroup
    {
        public CollectionGroup()
        {
            CollectionGroupSamples = new List<CollectionGroupSample>();
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? OwnerId { get; set; }
        public string Report { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Userhead Userhead { get; set; }

        // Reverse navigation
        public virtual ICollection<CollectionGroupSample> CollectionGroupSamples { get; set; }
    }
}
