/*
 * Maps TopViewedObject onto CIM_TopViewedObjects through INameResolver. It has a generated
 * identity Id, a required object type and view count, and optional object references plus SOWNER
 * and SREADOWNER columns of up to 24 characters.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class TopViewedObjectConfiguration : EntityTypeConfiguration<TopViewedObject>
  {
    public TopViewedObjectConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_TopViewedObjects"),
        resolver.ResolveSchema("dbo", "CIM_TopViewedObjects"));
      HasKey(x => x.Id);
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_TopViewedObjects")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
      // ObjectId and ObjectStringId are both optional, so a row may hold a numeric reference, a
      // string one, both or neither; only ObjectType and ViewsCount must be set.
      Property(x => x.ObjectId).HasColumnName(resolver.ResolveColumnName("ObjectId", "CIM_TopViewedObjects")).IsOptional();
      Property(x => x.ObjectStringId).HasColumnName(resolver.ResolveColumnName("ObjectStringId", "CIM_TopViewedObjects")).IsOptional().HasMaxLength(255);
      Property(x => x.ObjectType).HasColumnName(resolver.ResolveColumnName("ObjectType", "CIM_TopViewedObjects")).IsRequired().HasMaxLength(255);
      Property(x => x.ViewsCount).HasColumnName(resolver.ResolveColumnName("ViewsCount", "CIM_TopViewedObjects")).IsRequired();
      Property(x => x.Sowner).HasColumnName(resolver.ResolveColumnName("SOWNER", "CIM_TopViewedObjects")).IsOptional().HasMaxLength(24);
      Property(x => x.Sreadowner).HasColumnName(resolver.ResolveColumnName("SREADOWNER", "CIM_TopViewedObjects")).IsOptional().HasMaxLength(24);
    }
  }
}
