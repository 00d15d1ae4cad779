/*
 * Entity Framework entity joining a vendor, a product, a unit and a packaging into one purchasable
 * item, with its amounts stored as floats, audit columns, and virtual reverse collections of
 * inventories and upload links.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A product as a vendor sells it: in a package holding Amount of a unit. Mapped to
    /// CIM_VendorProducts by VendorProductConfiguration.
    /// </summary>
    public class VendorProduct
    {
        public VendorProduct()
        {
            Inventories = new List<Inventory>();
            VendorProductsUploads = new List<VendorProductsUpload>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public int UnitId { get; set; }
        /// <summary>
        /// PackageId does not follow the Entity Framework naming convention for the Packaging
        /// navigation below, so the link between the two has to come from the entity's mapping.
        /// </summary>
        public int PackageId { get; set; }
        /// <summary>
        /// All three amounts are single-precision floats, so fractional quantities keep about seven
        /// significant digits.
        /// </summary>
        public float RecommendedAmount { get; set; }
        public float ThresholdAmountPercent { get; set; }
        public float Amount { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Packaging Packaging { get; set; }
        public virtual Product Product { get; set; }
        public virtual Unit Unit { get; set; }
        public virtual Vendor Vendor { get; set; }

        // Reverse navigation
        public virtual ICollection<Inventory> Inventories { get; set; }
        public virtual ICollection<VendorProductsUpload> VendorProductsUploads { get; set; }
    }
}
