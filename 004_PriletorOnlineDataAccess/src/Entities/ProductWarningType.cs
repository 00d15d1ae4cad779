using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A warning type that applies to a product. Mapped to CIM_ProductWarningTypes by
    /// ProductWarningTypeConfiguration.
    /// </summary>
    public class ProductWarningType
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int WarningTypeId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Product Product { get; set; }
        public virtual WarningType WarningType { get; set; }
    }
}
