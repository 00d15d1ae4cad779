/*
 * Builds the Entity Framework code-first mapping for SaRecord onto the logical table CIM_SARecord.
 * Every table, schema and column name goes through the injected INameResolver, so the names
 * actually used are whatever it returns. The key is a database-generated identity, and Value is a
 * nullable text column capped at 2000 characters. The audit columns follow the same pattern as the
 * sibling configurations: a required creation time, with the creator and update fields optional.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class SaRecordConfiguration : EntityTypeConfiguration<SaRecord>
    {
        public SaRecordConfiguration(INameResolver resolver)
        {
            // One logical name feeds the table, schema and column lookups, so editing it changes
            // all three lookups together.
            const string tableName = "CIM_SARecord";

            // "dbo" is only the default handed to ResolveSchema; the schema used is the resolver's
            // answer.
            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            HasKey(x => x.Id);

            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName(nameof(SaRecord.Id), tableName))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.Value)
                .HasColumnName(resolver.ResolveColumnName(nameof(SaRecord.Value), tableName))
                .IsOptional()
                .HasMaxLength(2000);

            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SaRecord.CreatedOn), tableName))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(SaRecord.CreatedBy), tableName))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SaRecord.UpdatedOn), tableName))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(SaRecord.UpdatedBy), tableName))
                .IsOptional();
        }
    }
}
