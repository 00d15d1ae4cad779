/*
 * Holds a named storage rule with a description and audit fields, applied to locations and
 * products through join rows. The constructor starts both join collections empty.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A rule for storing products at locations. Mapped to CIM_StorageRules by
    /// StorageRuleConfiguration.
    /// </summary>
    public class StorageRule
    {
        public StorageRule()
        {
            // LocationStorageRule and ProductStorageRule rows each point back here through
            // StorageRuleId, one collection per side.
            LocationStorageRules = new List<LocationStorageRule>();
            ProductStorageRules = new List<ProductStorageRule>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<LocationStorageRule> LocationStorageRules { get; set; }
        public virtual ICollection<ProductStorageRule> ProductStorageRules { get; set; }
    }
}
