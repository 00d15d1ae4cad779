/*
 * Maps Supplier onto the CIM_Suppliers table for Entity Framework, passing every table, schema and
 * column name through an INameResolver before use. The constructor does all the work: it names the
 * table, makes Id a database-generated identity key, and sets each property's column, nullability
 * and maximum length.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class SupplierConfiguration : EntityTypeConfiguration<Supplier>
  {
    public SupplierConfiguration(INameResolver resolver)
    {
      // The resolver gets the default name, and for the schema also the table it belongs to; the
      // model uses whatever it returns, so these defaults hold only if the resolver returns them
      // unchanged.
      ToTable(resolver.ResolveTableName("CIM_Suppliers"),
        resolver.ResolveSchema("dbo", "CIM_Suppliers"));
      HasKey(x => x.Id);
      // Identity means the database assigns Id on insert and Entity Framework reads it back, so an
      // Id set on a new Supplier is not written.
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Suppliers")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
      Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Suppliers")).IsRequired().HasMaxLength(255);
      Property(x => x.Country).HasColumnName(resolver.ResolveColumnName("Country", "CIM_Suppliers")).IsRequired().HasMaxLength(25);
      Property(x => x.City).HasColumnName(resolver.ResolveColumnName("City", "CIM_Suppliers")).IsRequired().HasMaxLength(50);
      Property(x => x.State).HasColumnName(resolver.ResolveColumnName("State", "CIM_Suppliers")).IsRequired().HasMaxLength(20);
      Property(x => x.Zip).HasColumnName(resolver.ResolveColumnName("Zip", "CIM_Suppliers")).IsRequired().HasMaxLength(15);
      Property(x => x.Address).HasColumnName(resolver.ResolveColumnName("Address", "CIM_Suppliers")).IsRequired().HasMaxLength(255);
      Property(x => x.Phone).HasColumnName(resolver.ResolveColumnName("Phone", "CIM_Suppliers")).IsRequired().HasMaxLength(20);
      Property(x => x.Email).HasColumnName(resolver.ResolveColumnName("Email", "CIM_Suppliers")).IsRequired().HasMaxLength(255);
      Property(x => x.LogoLink).HasColumnName(resolver.ResolveColumnName("LogoLink", "CIM_Suppliers")).IsRequired().HasMaxLength(255);
      // CreatedOn is the only required audit column; CreatedBy, UpdatedOn and UpdatedBy may stay
      // null, for example on a row that has never been updated.
      Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Suppliers")).IsRequired();
      Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Suppliers")).IsOptional();
      Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Suppliers")).IsOptional();
      Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Suppliers")).IsOptional();
    }
  }
}
