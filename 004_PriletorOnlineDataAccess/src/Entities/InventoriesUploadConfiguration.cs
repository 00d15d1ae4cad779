/*
 * Maps the InventoriesUpload entity to the CIM_InventoriesUploads table for Entity Framework.
 * Every logical table, schema and column name goes through the injected INameResolver, so the
 * physical names are whatever it returns. Each row links one Upload to one Inventory under one
 * DocumentType. A row also carries an OrderNumber and audit columns, and all three links have
 * cascade delete turned off.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class InventoriesUploadConfiguration : EntityTypeConfiguration<InventoriesUpload>
    {
        public InventoriesUploadConfiguration(INameResolver resolver)
        {
            // "dbo" is only a default handed to ResolveSchema along with the logical table name;
            // the schema actually used is the resolver's result.
            this.ToTable(resolver.ResolveTableName("CIM_InventoriesUploads"), resolver.ResolveSchema("dbo", "CIM_InventoriesUploads"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_InventoriesUploads")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // UploadId, DocumentTypeId and InventoryId are required and are reused below as
            // foreign keys, so a row cannot be saved without all three parents.
            this.Property(x => x.UploadId).HasColumnName(resolver.ResolveColumnName("UploadId", "CIM_InventoriesUploads")).IsRequired();
            this.Property(x => x.DocumentTypeId).HasColumnName(resolver.ResolveColumnName("DocumentTypeId", "CIM_InventoriesUploads")).IsRequired();
            this.Property(x => x.InventoryId).HasColumnName(resolver.ResolveColumnName("InventoryId", "CIM_InventoriesUploads")).IsRequired();
            this.Property(x => x.OrderNumber).HasColumnName(resolver.ResolveColumnName("OrderNumber", "CIM_InventoriesUploads")).IsRequired();
            this.Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_InventoriesUploads")).IsRequired();
            // Only CreatedOn is required among the audit columns; CreatedBy, UpdatedOn and
            // UpdatedBy stay nullable, so a row can be saved with just CreatedOn set.
            this.Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_InventoriesUploads")).IsOptional();
            this.Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_InventoriesUploads")).IsOptional();
            this.Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_InventoriesUploads")).IsOptional();

            // Relationships
            this.HasRequired(a => a.DocumentType).WithMany(b => b.InventoriesUploads).HasForeignKey(c => c.DocumentTypeId).WillCascadeOnDelete(false);
            // With cascade delete off, deleting an Inventory, Upload or DocumentType does not make
            // Entity Framework remove these rows, so they have to be dealt with first.
            this.HasRequired(a => a.Inventory).WithMany(b => b.InventoriesUploads).HasForeignKey(c => c.InventoryId).WillCascadeOnDelete(false);
            this.HasRequired(a => a.Upload).WithMany(b => b.InventoriesUploads).HasForeignKey(c => c.UploadId).WillCascadeOnDelete(false);
        }
    }
}
