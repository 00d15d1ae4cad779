/*
 * Maps SafetyType onto the logical table CIM_SafetyTypes, resolving each table, schema and column
 * name through INameResolver. Id is an identity the database assigns on insert. Name is mandatory
 * and Description optional, and they are capped at 255 and 2000 characters.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class SafetyTypeConfiguration : EntityTypeConfiguration<SafetyType>
    {
        public SafetyTypeConfiguration(INameResolver resolver)
        {
            // The same constant is reused as the table argument for every column lookup, so the
            // resolver can tell which table a column belongs to.
            const string tableName = "CIM_SafetyTypes";

            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            HasKey(x => x.Id);

            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.Id), tableName))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // Because Name is required with a 255 cap, Entity Framework validation rejects a null
            // or a longer name on save, before any SQL runs.
            Property(x => x.Name)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.Name), tableName))
                .IsRequired()
                .HasMaxLength(255);
            Property(x => x.Description)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.Description), tableName))
                .IsOptional()
                .HasMaxLength(2000);
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.CreatedOn), tableName))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.CreatedBy), tableName))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.UpdatedOn), tableName))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(SafetyType.UpdatedBy), tableName))
                .IsOptional();
        }
    }
}
