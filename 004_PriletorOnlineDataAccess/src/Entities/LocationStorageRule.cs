using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A storage rule that applies to a location. Mapped to CIM_LocationStorageRules by
    /// LocationStorageRuleConfiguration.
    /// </summary>
    public class LocationStorageRule
    {
        public int Id { get; set; }
        public int LocationId { get; set; }
        public int StorageRuleId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Location Location { get; set; }
        public virtual StorageRule StorageRule { get; set; }
    }
}
