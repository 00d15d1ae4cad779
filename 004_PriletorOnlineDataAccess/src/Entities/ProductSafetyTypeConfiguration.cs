/*
 * Maps ProductSafetyType, a row linking one product to one safety type, onto
 * CIM_ProductSafetyTypes. The row has its own identity key rather than a composite key of the two
 * ids, so this mapping alone does not stop the same pair from being stored twice. Names come from
 * the injected resolver at construction.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ProductSafetyTypeConfiguration : EntityTypeConfiguration<ProductSafetyType>
    {
        public ProductSafetyTypeConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_ProductSafetyTypes"), resolver.ResolveSchema("dbo", "CIM_ProductSafetyTypes"));
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_ProductSafetyTypes")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.ProductId).HasColumnName(resolver.ResolveColumnName("ProductId", "CIM_ProductSafetyTypes")).IsRequired();
            Property(x => x.SafetyTypeId).HasColumnName(resolver.ResolveColumnName("SafetyTypeId", "CIM_ProductSafetyTypes")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ProductSafetyTypes")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ProductSafetyTypes")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ProductSafetyTypes")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ProductSafetyTypes")).IsOptional();

            // Both sides are required one-to-many links: Product.ProductSafetyTypes and
            // SafetyType.ProductSafetyTypes are the inverse collections, and neither foreign key
            // may be null.
            this.HasRequired(a => a.Product)
                .WithMany(b => b.ProductSafetyTypes)
                .HasForeignKey(c => c.ProductId).WillCascadeOnDelete(false);

            // With cascade off, deleting a safety type that is still linked to a product fails in
            // the database until these rows are removed.
            this.HasRequired(a => a.SafetyType)
                .WithMany(b => b.ProductSafetyTypes)
                .HasForeignKey(c => c.SafetyTypeId).WillCascadeOnDelete(false);
        }
    }
}
