/*
 * Maps LocationUpload to CIM_LocationUploads through INameResolver. It has the same shape as
 * InventoriesUploadConfiguration, with LocationId in place of InventoryId. Each row ties one
 * Upload to one Location under one DocumentType and carries an OrderNumber plus audit columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class LocationUploadConfiguration : EntityTypeConfiguration<LocationUpload>
    {
        public LocationUploadConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_LocationUploads"), resolver.ResolveSchema("dbo", "CIM_LocationUploads"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_LocationUploads")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // All three foreign keys are required, so a row cannot be saved without an Upload, a
            // DocumentType and a Location.
            this.Property(x => x.UploadId).HasColumnName(resolver.ResolveColumnName("UploadId", "CIM_LocationUploads")).IsRequired();
            this.Property(x => x.DocumentTypeId).HasColumnName(resolver.ResolveColumnName("DocumentTypeId", "CIM_LocationUploads")).IsRequired();
            this.Property(x => x.LocationId).HasColumnName(resolver.ResolveColumnName("LocationId", "CIM_LocationUploads")).IsRequired();
            // OrderNumber is required, but this mapping sets no uniqueness or range for it.
            this.Property(x => x.OrderNumber).HasColumnName(resolver.ResolveColumnName("OrderNumber", "CIM_LocationUploads")).IsRequired();
            this.Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_LocationUploads")).IsRequired();
            this.Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_LocationUploads")).IsOptional();
            this.Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_LocationUploads")).IsOptional();
            this.Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_LocationUploads")).IsOptional();

            // Relationships
            this.HasRequired(a => a.DocumentType).WithMany(b => b.LocationUploads).HasForeignKey(c => c.DocumentTypeId).WillCascadeOnDelete(false);
            // Location, Upload and DocumentType each expose a LocationUploads collection as the
            // inverse navigation; with cascade off, deleting any of them leaves these rows in
            // place.
            this.HasRequired(a => a.Location).WithMany(b => b.LocationUploads).HasForeignKey(c => c.LocationId).WillCascadeOnDelete(false);
            this.HasRequired(a => a.Upload).WithMany(b => b.LocationUploads).HasForeignKey(c => c.UploadId).WillCascadeOnDelete(false);
        }
    }
}
