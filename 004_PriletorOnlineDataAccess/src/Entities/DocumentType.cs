/*
 * An entity with audit fields and four reverse navigation collections, one for each kind of entity
 * that can hold documents. The constructor fills these collections so that a new instance can take
 * documents before it is saved.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// The kind of a document attached to an inventory, location, product or vendor product. Mapped to
    /// CIM_DocumentTypes by DocumentTypeConfiguration.
    /// </summary>
    public class DocumentType
    {
        public DocumentType()
        {
            // Empty lists let code add uploads and documents to a new DocumentType without a null
            // check.
            InventoriesUploads = new List<InventoriesUpload>();
            LocationUploads = new List<LocationUpload>();
            ProductDocuments = new List<ProductDocument>();
            VendorProductsUploads = new List<VendorProductsUpload>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// CreatedOn and CreatedBy record creation. The nullable UpdatedOn and UpdatedBy stay null
        /// until an update sets them.
        /// </summary>
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<InventoriesUpload> InventoriesUploads { get; set; }
        public virtual ICollection<LocationUpload> LocationUploads { get; set; }
        public virtual ICollection<ProductDocument> ProductDocuments { get; set; }
        public virtual ICollection<VendorProductsUpload> VendorProductsUploads { get; set; }
    }
}
