/*
 * Holds a product with a base unit, expiry alert days and audit fields. It links to documents,
 * images, vendor products and mixture template components, and to safety types, warning types and
 * storage rules through join rows. The constructor starts all seven collections empty, so a new
 * product can gather related rows before it is saved.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A product, measured in its base unit. Mapped to CIM_Products by ProductConfiguration.
    /// </summary>
    public class Product
    {
        public Product()
        {
            MixTemplComps = new List<MixTemplComp>();
            ProductDocuments = new List<ProductDocument>();
            ProductImages = new List<ProductImage>();
            ProductSafetyTypes = new List<ProductSafetyType>();
            ProductStorageRules = new List<ProductStorageRule>();
            ProductWarningTypes = new List<ProductWarningType>();
            VendorProducts = new List<VendorProduct>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CasNumber { get; set; }
        public bool NeedCertification { get; set; }
        public int ExpiryAlertDays { get; set; }
        /// <summary>
        /// BaseUnitId is the only unit key here and Unit the only unit navigation, though the two
        /// names differ.
        /// </summary>
        public int BaseUnitId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Unit Unit { get; set; }

        // Reverse navigation
        public virtual ICollection<MixTemplComp> MixTemplComps { get; set; }
        public virtual ICollection<ProductDocument> ProductDocuments { get; set; }
        public virtual ICollection<ProductImage> ProductImages { get; set; }
        /// <summary>
        /// These three hold join rows such as ProductSafetyType, each with its own Id and audit
        /// fields, rather than the safety, storage or warning types themselves.
        /// </summary>
        public virtual ICollection<ProductSafetyType> ProductSafetyTypes { get; set; }
        public virtual ICollection<ProductStorageRule> ProductStorageRules { get; set; }
        public virtual ICollection<ProductWarningType> ProductWarningTypes { get; set; }
        public virtual ICollection<VendorProduct> VendorProducts { get; set; }
    }
}
