/*
 * Maps LocationCodeGroup to CIM_LocationCodeGroups through INameResolver, with a generated Id, a
 * required LocationCodeId and an optional GroupName of up to 24 characters.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class LocationCodeGroupConfiguration : EntityTypeConfiguration<LocationCodeGroup>
    {
        public LocationCodeGroupConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_LocationCodeGroups"), resolver.ResolveSchema("dbo", "CIM_LocationCodeGroups"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_LocationCodeGroups")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // No relationship is configured in this class, so LocationCodeId is mapped as a plain
            // required column, with no navigation property or cascade setting coming from here.
            this.Property(x => x.LocationCodeId).HasColumnName(resolver.ResolveColumnName("LocationCodeId", "CIM_LocationCodeGroups")).IsRequired();
            this.Property(x => x.GroupName).HasColumnName(resolver.ResolveColumnName("GroupName", "CIM_LocationCodeGroups")).IsOptional().HasMaxLength(24);
        }
    }
}
