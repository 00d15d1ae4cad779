/*
 * Maps Unit onto CIM_Units through INameResolver, with an identity Id, a required Name and
 * ConversionFactor, audit columns, and an optional link from BaseUnitId to BaseUnit.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UnitConfiguration : EntityTypeConfiguration<Unit>
  {
    public UnitConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_Units"),
        resolver.ResolveSchema("dbo", "CIM_Units"));
      HasKey(x => x.Id);
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Units")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
      Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Units")).IsRequired().HasMaxLength(255);
      // BaseUnitId is nullable, so a unit may have no base unit; the relationship at the end of
      // the constructor makes it the foreign key for BaseUnit.
      Property(x => x.BaseUnitId).HasColumnName(resolver.ResolveColumnName("BaseUnitId", "CIM_Units")).IsOptional();
      Property(x => x.ConversionFactor).HasColumnName(resolver.ResolveColumnName("ConversionFactor", "CIM_Units")).IsRequired();
      Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Units")).IsRequired();
      Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Units")).IsOptional();
      Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Units")).IsOptional();
      Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Units")).IsOptional();
      // Cascade delete is off, so deleting the entity referenced as BaseUnit does not remove the
      // rows in its Units collection.
      HasOptional(a => a.BaseUnit).WithMany(b => b.Units).HasForeignKey(c => c.BaseUnitId).WillCascadeOnDelete(false);
    }
  }
}
