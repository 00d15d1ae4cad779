/*
 * Entity Framework entity for one stored file: its name, path, extension and optional length, a
 * required upload type, audit columns, and virtual collections of the link rows in other tables
 * that refer to it.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A stored file. Mapped to CIM_Uploads by UploadConfiguration.
    /// </summary>
    public class Upload
    {
        public Upload()
        {
            // Every reverse collection starts empty, so a new upload can gain links before it is
            // saved without null checks.
            InventoriesUploads = new List<InventoriesUpload>();
            LocationUploads = new List<LocationUpload>();
            ProductDocuments = new List<ProductDocument>();
            SampleImages = new List<SampleImage>();
            UserExtensions = new List<UserExtension>();
            VendorProductsUploads = new List<VendorProductsUpload>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Nullable, so a row may store no length at all.
        /// </summary>
        public long? Length { get; set; }
        /// <summary>
        /// Non-nullable, so every upload must name an UploadType; an unset value stays 0.
        /// </summary>
        public int UploadTypeId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual UploadType UploadType { get; set; }

        // Reverse navigation
        public virtual ICollection<InventoriesUpload> InventoriesUploads { get; set; }
        public virtual ICollection<LocationUpload> LocationUploads { get; set; }
        public virtual ICollection<ProductDocument> ProductDocuments { get; set; }
        public virtual ICollection<SampleImage> SampleImages { get; set; }
        public virtual ICollection<UserExtension> UserExtensions { get; set; }
        public virtual ICollection<VendorProductsUpload> VendorProductsUploads { get; set; }
    }
}
