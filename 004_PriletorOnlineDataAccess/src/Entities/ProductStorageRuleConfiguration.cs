/*
 * Maps ProductStorageRule, the link between one product and one storage rule, onto
 * CIM_ProductStorageRules, with the same resolver-driven naming and audit columns as the other
 * link tables. The row is keyed by a database-generated Id, not by the pair of foreign keys, so
 * this mapping does not enforce that each product and rule pair is unique.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ProductStorageRuleConfiguration : EntityTypeConfiguration<ProductStorageRule>
    {
        public ProductStorageRuleConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_ProductStorageRules"), resolver.ResolveSchema("dbo", "CIM_ProductStorageRules"));
            HasKey(x => x.Id);

            // Entity Framework fills Id from the database after insert, so new rows should leave
            // it at its default.
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_ProductStorageRules")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.ProductId).HasColumnName(resolver.ResolveColumnName("ProductId", "CIM_ProductStorageRules")).IsRequired();
            Property(x => x.StorageRuleId).HasColumnName(resolver.ResolveColumnName("StorageRuleId", "CIM_ProductStorageRules")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ProductStorageRules")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ProductStorageRules")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ProductStorageRules")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ProductStorageRules")).IsOptional();

            this.HasRequired(a => a.Product)
                .WithMany(b => b.ProductStorageRules)
                .HasForeignKey(c => c.ProductId).WillCascadeOnDelete(false);

            // ProductId and StorageRuleId are both non-nullable and neither link cascades, so
            // removing a product or a storage rule requires deleting its link rows first.
            this.HasRequired(a => a.StorageRule)
                .WithMany(b => b.ProductStorageRules)
                .HasForeignKey(c => c.StorageRuleId).WillCascadeOnDelete(false);
        }
    }
}
