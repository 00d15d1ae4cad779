/*
 * Maps Setting onto the logical table CIM_Settings as a key/value store keyed by a string, with
 * names resolved through INameResolver. Value is nullable text up to 2000 characters, and the
 * creation time is required while the other audit fields are optional.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.DataAccess.Entities
{
    public class SettingConfiguration : EntityTypeConfiguration<Setting>
    {
        public SettingConfiguration(INameResolver resolver)
        {
            const string tableName = "CIM_Settings";

            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            // The string Key is the primary key, so each key can appear only once and a second
            // insert with the same key fails.
            HasKey(x => x.Key);
            // DatabaseGeneratedOption.None makes the caller supply the key; a null or
            // over-255-character key fails validation on save.
            Property(x => x.Key)
                .HasColumnName(resolver.ResolveColumnName(nameof(Setting.Key), tableName))
                .IsRequired()
                .HasMaxLength(255)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);

            // Optional, so a setting may exist with a null value, which is distinct from an empty
            // string.
            Property(x => x.Value)
                .HasColumnName(resolver.ResolveColumnName(nameof(Setting.Value), tableName))
                .IsOptional()
                .HasMaxLength(2000);

            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(Setting.CreatedOn), tableName))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(Setting.CreatedBy), tableName))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(Setting.UpdatedOn), tableName))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(Setting.UpdatedBy), tableName))
                .IsOptional();
        }
    }
}
