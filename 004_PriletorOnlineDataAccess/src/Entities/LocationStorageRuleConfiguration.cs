/*
 * Maps LocationStorageRule to CIM_LocationStorageRules through INameResolver as a link row joining
 * one Location to one StorageRule, with its own generated Id and audit columns. Both links are
 * required and have cascade delete off, so removing a Location or StorageRule does not remove
 * these rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class LocationStorageRuleConfiguration : EntityTypeConfiguration<LocationStorageRule>
    {
        public LocationStorageRuleConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_LocationStorageRules"), resolver.ResolveSchema("dbo", "CIM_LocationStorageRules"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_LocationStorageRules")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // LocationId and StorageRuleId are the foreign keys of the relationships below; no
            // unique index over the pair is set here, so this mapping does not prevent the same
            // pair from appearing twice.
            this.Property(x => x.LocationId).HasColumnName(resolver.ResolveColumnName("LocationId", "CIM_LocationStorageRules")).IsRequired();
            this.Property(x => x.StorageRuleId).HasColumnName(resolver.ResolveColumnName("StorageRuleId", "CIM_LocationStorageRules")).IsRequired();
            // CreatedOn is the only required audit column.
            this.Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_LocationStorageRules")).IsRequired();
            this.Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_LocationStorageRules")).IsOptional();
            this.Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_LocationStorageRules")).IsOptional();
            this.Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_LocationStorageRules")).IsOptional();

            // Relationships
            this.HasRequired(a => a.Location).WithMany(b => b.LocationStorageRules).HasForeignKey(c => c.LocationId).WillCascadeOnDelete(false);
            // StorageRule exposes a LocationStorageRules collection as the inverse side, as
            // Location does above, so the link can be navigated from both ends.
            this.HasRequired(a => a.StorageRule).WithMany(b => b.LocationStorageRules).HasForeignKey(c => c.StorageRuleId).WillCascadeOnDelete(false);
        }
    }
}
