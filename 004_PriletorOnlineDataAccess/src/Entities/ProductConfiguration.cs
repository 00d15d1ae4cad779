/*
 * Maps Product onto CIM_Products through Entity Framework's fluent API, with length limits on its
 * text columns and a required link to a base unit. Every physical name comes from the injected
 * resolver, which is given the logical column name plus the table name, so both strings must
 * change together if the table is renamed.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ProductConfiguration : EntityTypeConfiguration<Product>
    {
        public ProductConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_Products"), resolver.ResolveSchema("dbo", "CIM_Products"));
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Products")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Products")).IsRequired().HasMaxLength(255);
            Property(x => x.Description).HasColumnName(resolver.ResolveColumnName("Description", "CIM_Products")).IsOptional().HasMaxLength(2000);
            // The property is CasNumber, but the logical column name is CASNumber; this string,
            // not the property name, is what reaches the resolver. The column holds at most 12
            // characters.
            Property(x => x.CasNumber).HasColumnName(resolver.ResolveColumnName("CASNumber", "CIM_Products")).IsRequired().HasMaxLength(12);
            Property(x => x.NeedCertification).HasColumnName(resolver.ResolveColumnName("NeedCertification", "CIM_Products")).IsRequired();
            Property(x => x.ExpiryAlertDays).HasColumnName(resolver.ResolveColumnName("ExpiryAlertDays", "CIM_Products")).IsRequired();
            Property(x => x.BaseUnitId).HasColumnName(resolver.ResolveColumnName("BaseUnitId", "CIM_Products")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Products")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Products")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Products")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Products")).IsOptional();

            // BaseUnitId is required and points at Unit, whose Products collection is the inverse
            // side. With cascade off, a unit still used by products cannot be deleted until those
            // products are removed or moved to another unit.
            this.HasRequired(a => a.Unit)
                .WithMany(b => b.Products)
                .HasForeignKey(c => c.BaseUnitId).WillCascadeOnDelete(false);
        }
    }
}
