/*
 * Maps LocationCode to CIM_LocationCodes through INameResolver, with a database-generated Id, a
 * required code, an optional description and no relationships.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class LocationCodeConfiguration : EntityTypeConfiguration<LocationCode>
    {
        public LocationCodeConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_LocationCodes"), resolver.ResolveSchema("dbo", "CIM_LocationCodes"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_LocationCodes")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // The property is named LocationCode_ because C# forbids a member named like its
            // enclosing type, yet the logical column name sent to the resolver is still
            // LocationCode; it is required, with at most 24 characters.
            this.Property(x => x.LocationCode_).HasColumnName(resolver.ResolveColumnName("LocationCode", "CIM_LocationCodes")).IsRequired().HasMaxLength(24);
            this.Property(x => x.Description).HasColumnName(resolver.ResolveColumnName("Description", "CIM_LocationCodes")).IsOptional().HasMaxLength(60);
        }
    }
}
