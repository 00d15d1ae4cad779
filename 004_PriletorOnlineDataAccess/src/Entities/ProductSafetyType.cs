using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A safety type that applies to a product. Mapped to CIM_ProductSafetyTypes by
    /// ProductSafetyTypeConfiguration.
    /// </summary>
    public class ProductSafetyType
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int SafetyTypeId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Product Product { get; set; }
        public virtual SafetyType SafetyType { get; set; }
    }
}
