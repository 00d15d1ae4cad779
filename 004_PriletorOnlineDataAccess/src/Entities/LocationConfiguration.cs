/*
 * Maps Location to CIM_Locations through INameResolver, with required Name and CreatedOn and
 * optional address, coordinate and audit columns. An optional Parent link runs through ParentId.
 * Other configurations here treat Location as a required principal: Inventory, LocationStorageRule
 * and LocationUpload each hold a required LocationId, all with cascade delete off.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class LocationConfiguration : EntityTypeConfiguration<Location>
    {
        public LocationConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_Locations"), resolver.ResolveSchema("dbo", "CIM_Locations"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Locations")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // ParentId is nullable, so a location can exist with no parent; it serves as the
            // foreign key of the Parent relationship at the end of the constructor, whose inverse
            // collection is Locations.
            this.Property(x => x.ParentId).HasColumnName(resolver.ResolveColumnName("ParentId", "CIM_Locations")).IsOptional();
            this.Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Locations")).IsRequired().HasMaxLength(255);
            // Address parts have separate caps: Country 25, City 50, State 20, Zip 15 and Address
            // 255 characters; for example, a 16-character Zip fails validation on save.
            this.Property(x => x.Country).HasColumnName(resolver.ResolveColumnName("Country", "CIM_Locations")).IsOptional().HasMaxLength(25);
            this.Property(x => x.City).HasColumnName(resolver.ResolveColumnName("City", "CIM_Locations")).IsOptional().HasMaxLength(50);
            this.Property(x => x.State).HasColumnName(resolver.ResolveColumnName("State", "CIM_Locations")).IsOptional().HasMaxLength(20);
            this.Property(x => x.Zip).HasColumnName(resolver.ResolveColumnName("Zip", "CIM_Locations")).IsOptional().HasMaxLength(15);
            this.Property(x => x.Address).HasColumnName(resolver.ResolveColumnName("Address", "CIM_Locations")).IsOptional().HasMaxLength(255);
            // Longitude and Latitude are optional and have no precision set here, so their column
            // type follows the property type and Entity Framework's defaults.
            this.Property(x => x.Longitude).HasColumnName(resolver.ResolveColumnName("Longitude", "CIM_Locations")).IsOptional();
            this.Property(x => x.Latitude).HasColumnName(resolver.ResolveColumnName("Latitude", "CIM_Locations")).IsOptional();
            // Description shares the 2000-character cap used for Inventory.Comment.
            this.Property(x => x.Description).HasColumnName(resolver.ResolveColumnName("Description", "CIM_Locations")).IsOptional().HasMaxLength(2000);
            this.Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Locations")).IsRequired();
            this.Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Locations")).IsOptional();
            this.Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Locations")).IsOptional();
            this.Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Locations")).IsOptional();

            // Relationships
            this.HasOptional(a => a.Parent).WithMany(b => b.Locations).HasForeignKey(c => c.ParentId).WillCascadeOnDelete(false);
        }
    }
}
