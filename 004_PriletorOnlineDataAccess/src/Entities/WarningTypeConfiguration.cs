/*
 * Maps the WarningType model to its table with Entity Framework's fluent API, entirely in the
 * constructor. The injected INameResolver resolves every table, schema and column name. The model
 * has a database-generated key, a required name, an optional long description and the shared audit
 * columns, and it declares no relationships.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Entities
{
    public class WarningTypeConfiguration : EntityTypeConfiguration<WarningType>
    {
        public WarningTypeConfiguration(INameResolver resolver)
        {
            // The logical table name and the default schema dbo are passed to the resolver, whose
            // results are the names Entity Framework uses.
            ToTable(resolver.ResolveTableName("CIM_WarningTypes"), resolver.ResolveSchema("dbo", "CIM_WarningTypes"));
            HasKey(x => x.Id);

            // Id is the key, and the database generates it, so new warning types are saved without
            // one.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_WarningTypes"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Name is required and capped at 255 characters.
            Property(x => x.Name)
                .HasColumnName(resolver.ResolveColumnName("Name", "CIM_WarningTypes"))
                .IsRequired()
                .HasMaxLength(255);

            // Description may be null and can hold up to 2000 characters.
            Property(x => x.Description)
                .HasColumnName(resolver.ResolveColumnName("Description", "CIM_WarningTypes"))
                .IsOptional()
                .HasMaxLength(2000);

            // CreatedOn is required, while CreatedBy, UpdatedOn and UpdatedBy may be null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_WarningTypes"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_WarningTypes"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_WarningTypes"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_WarningTypes"))
                .IsOptional();
        }
    }
}
