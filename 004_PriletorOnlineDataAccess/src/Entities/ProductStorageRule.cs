using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A storage rule that applies to a product. Mapped to CIM_ProductStorageRules by
    /// ProductStorageRuleConfiguration.
    /// </summary>
    public class ProductStorageRule
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int StorageRuleId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Product Product { get; set; }
        public virtual StorageRule StorageRule { get; set; }
    }
}
