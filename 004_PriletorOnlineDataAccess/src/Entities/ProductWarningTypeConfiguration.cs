/*
 * Maps ProductWarningType, linking one product to one warning type, onto CIM_ProductWarningTypes.
 * Each physical name is looked up through the injected resolver with the table name as context,
 * which is why that literal repeats on every line and has to be kept in step throughout the
 * constructor.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ProductWarningTypeConfiguration : EntityTypeConfiguration<ProductWarningType>
    {
        public ProductWarningTypeConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_ProductWarningTypes"), resolver.ResolveSchema("dbo", "CIM_ProductWarningTypes"));
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_ProductWarningTypes")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.ProductId).HasColumnName(resolver.ResolveColumnName("ProductId", "CIM_ProductWarningTypes")).IsRequired();
            Property(x => x.WarningTypeId).HasColumnName(resolver.ResolveColumnName("WarningTypeId", "CIM_ProductWarningTypes")).IsRequired();
            // CreatedOn is the only required audit column; CreatedBy, UpdatedOn and UpdatedBy map
            // to nullable columns, so rows that were never updated store null there.
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ProductWarningTypes")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ProductWarningTypes")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ProductWarningTypes")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ProductWarningTypes")).IsOptional();

            // These are required, non-cascading links to Product and WarningType, so a product or
            // warning type still referenced here cannot be deleted until these rows are deleted.
            this.HasRequired(a => a.Product)
                .WithMany(b => b.ProductWarningTypes)
                .HasForeignKey(c => c.ProductId).WillCascadeOnDelete(false);

            this.HasRequired(a => a.WarningType)
                .WithMany(b => b.ProductWarningTypes)
                .HasForeignKey(c => c.WarningTypeId).WillCascadeOnDelete(false);
        }
    }
}
