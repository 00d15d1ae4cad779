/*
 * Maps StorageRule onto the logical table CIM_StorageRules using the same pattern as
 * SafetyTypeConfiguration. It has an identity Id, a required Name of up to 255 characters, an
 * optional Description of up to 2000, and audit columns. Every table, schema and column name is
 * resolved through INameResolver, with the logical table name passed along so column lookups know
 * their table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class StorageRuleConfiguration : EntityTypeConfiguration<StorageRule>
    {
        public StorageRuleConfiguration(INameResolver resolver)
        {
            // This logical name is both the resolver's table input and the context for each column
            // lookup below.
            const string tableName = "CIM_StorageRules";

            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            HasKey(x => x.Id);

            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.Id), tableName))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Required with a 255 cap, so a null or longer name is rejected by validation on save.
            Property(x => x.Name)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.Name), tableName))
                .IsRequired()
                .HasMaxLength(255);

            // Description may be null; when present it is limited to 2000 characters.
            Property(x => x.Description)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.Description), tableName))
                .IsOptional()
                .HasMaxLength(2000);

            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.CreatedOn), tableName))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.CreatedBy), tableName))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.UpdatedOn), tableName))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(StorageRule.UpdatedBy), tableName))
                .IsOptional();
        }
    }
}
