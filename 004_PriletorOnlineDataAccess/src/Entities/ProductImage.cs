using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An image of a product; IsMain marks the main one. Mapped to CIM_ProductImages by
    /// ProductImageConfiguration.
    /// </summary>
    public class ProductImage
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string ImageLink { get; set; }
        public int OrderNumber { get; set; }
        public bool IsMain { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Product Product { get; set; }
    }
}
