/*
 * Maps Inventory to CIM_Inventories through INameResolver, setting which columns are required or
 * nullable and how long the strings may be. It configures six relationships: three optional ones
 * (mixture template, supplier, vendor product) through nullable keys and three required ones
 * (consumption unit, location, storage unit). Cascade delete is off for all six. Inventory is also
 * the principal that InventoriesUploadConfiguration points at through InventoryId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class InventoryConfiguration : EntityTypeConfiguration<Inventory>
    {
        public InventoryConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_Inventories"), resolver.ResolveSchema("dbo", "CIM_Inventories"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Inventories")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // Name is required and capped at 255 characters; by default Entity Framework's
            // validation on save rejects longer values.
            this.Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Inventories")).IsRequired().HasMaxLength(255);
            // VendorProductId and SupplierId are nullable because their relationships below are
            // optional, so an inventory item can exist without either.
            this.Property(x => x.VendorProductId).HasColumnName(resolver.ResolveColumnName("VendorProductId", "CIM_Inventories")).IsOptional();
            this.Property(x => x.SupplierId).HasColumnName(resolver.ResolveColumnName("SupplierId", "CIM_Inventories")).IsOptional();
            // StorageUnitId, ConsumptionUnitId and LocationId are required, matching the
            // HasRequired relationships at the end of the constructor.
            this.Property(x => x.StorageUnitId).HasColumnName(resolver.ResolveColumnName("StorageUnitId", "CIM_Inventories")).IsRequired();
            this.Property(x => x.ConsumptionUnitId).HasColumnName(resolver.ResolveColumnName("ConsumptionUnitId", "CIM_Inventories")).IsRequired();
            this.Property(x => x.LocationId).HasColumnName(resolver.ResolveColumnName("LocationId", "CIM_Inventories")).IsRequired();
            this.Property(x => x.ShelfLife).HasColumnName(resolver.ResolveColumnName("ShelfLife", "CIM_Inventories")).IsOptional();
            // AvailableAmount, AmountPercent and TotalAmount are each required. Nothing in this
            // mapping links them or limits their ranges, so keeping them consistent is up to the
            // code that sets them.
            this.Property(x => x.AvailableAmount).HasColumnName(resolver.ResolveColumnName("AvailableAmount", "CIM_Inventories")).IsRequired();
            this.Property(x => x.AmountPercent).HasColumnName(resolver.ResolveColumnName("AmountPercent", "CIM_Inventories")).IsRequired();
            this.Property(x => x.TotalAmount).HasColumnName(resolver.ResolveColumnName("TotalAmount", "CIM_Inventories")).IsRequired();
            // ItemCode is required and at most 24 characters, far shorter than the 255 allowed for
            // Name.
            this.Property(x => x.ItemCode).HasColumnName(resolver.ResolveColumnName("ItemCode", "CIM_Inventories")).IsRequired().HasMaxLength(24);
            this.Property(x => x.Price).HasColumnName(resolver.ResolveColumnName("Price", "CIM_Inventories")).IsRequired();
            // MixtureTemplateId is optional while IsMixture is a separate required flag; this
            // mapping does not tie one to the other.
            this.Property(x => x.MixtureTemplateId).HasColumnName(resolver.ResolveColumnName("MixtureTemplateId", "CIM_Inventories")).IsOptional();
            this.Property(x => x.IsMixture).HasColumnName(resolver.ResolveColumnName("IsMixture", "CIM_Inventories")).IsRequired();
            // Comment is nullable and capped at 2000 characters.
            this.Property(x => x.Comment).HasColumnName(resolver.ResolveColumnName("Comment", "CIM_Inventories")).IsOptional().HasMaxLength(2000);
            this.Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Inventories")).IsRequired();
            this.Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Inventories")).IsOptional();
            this.Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Inventories")).IsOptional();
            this.Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Inventories")).IsOptional();

            // Relationships
            this.HasOptional(a => a.MixtureTemplate).WithMany(b => b.Inventories).HasForeignKey(c => c.MixtureTemplateId).WillCascadeOnDelete(false);
            // For these optional links, deleting a tracked Supplier, VendorProduct or
            // MixtureTemplate leads Entity Framework to null the key on loaded dependents instead
            // of deleting them; rows not loaded keep their old key.
            this.HasOptional(a => a.Supplier).WithMany(b => b.Inventories).HasForeignKey(c => c.SupplierId).WillCascadeOnDelete(false);
            this.HasOptional(a => a.VendorProduct).WithMany(b => b.Inventories).HasForeignKey(c => c.VendorProductId).WillCascadeOnDelete(false);
            // ConsumptionUnit and StorageUnit each use their own inverse collection, named
            // ConsumptionUnit and StorageUnit on the related type, so the two foreign keys form
            // separate relationships.
            this.HasRequired(a => a.ConsumptionUnit).WithMany(b => b.ConsumptionUnit).HasForeignKey(c => c.ConsumptionUnitId).WillCascadeOnDelete(false);
            // Location is required, so each inventory item has exactly one location; deleting a
            // Location does not remove its inventory rows.
            this.HasRequired(a => a.Location).WithMany(b => b.Inventories).HasForeignKey(c => c.LocationId).WillCascadeOnDelete(false);
            this.HasRequired(a => a.StorageUnit).WithMany(b => b.StorageUnit).HasForeignKey(c => c.StorageUnitId).WillCascadeOnDelete(false);
        }
    }
}
