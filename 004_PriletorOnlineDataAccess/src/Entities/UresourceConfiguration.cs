/*
 * Maps Uresource onto the URESOURCE table through INameResolver. It is keyed by three columns the
 * application supplies, UNUMBER, URTYPE and URVALUE, and also has an optional modification date, a
 * required hSec and an optional URDATA.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UresourceConfiguration : EntityTypeConfiguration<Uresource>
  {
    public UresourceConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("URESOURCE"),
        resolver.ResolveSchema("dbo", "URESOURCE"));
      // The order inside the anonymous type fixes the key order, so Find must be given Unumber,
      // Urtype and Urvalue in that order; a row is unique only by all three together.
      HasKey(x => new { x.Unumber, x.Urtype, x.Urvalue });
      Property(x => x.Unumber).HasColumnName(resolver.ResolveColumnName("UNUMBER", "URESOURCE")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
      Property(x => x.Urtype).HasColumnName(resolver.ResolveColumnName("URTYPE", "URESOURCE")).IsRequired().HasMaxLength(8).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
      Property(x => x.Urvalue).HasColumnName(resolver.ResolveColumnName("URVALUE", "URESOURCE")).IsRequired().HasMaxLength(24).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
      Property(x => x.Umoddate).HasColumnName(resolver.ResolveColumnName("UMODDATE", "URESOURCE")).IsOptional();
      Property(x => x.HSec).HasColumnName(resolver.ResolveColumnName("hSec", "URESOURCE")).IsRequired();
      // int.MaxValue gives URDATA the largest length a column can declare.
      Property(x => x.Urdata).HasColumnName(resolver.ResolveColumnName("URDATA", "URESOURCE")).IsOptional().HasMaxLength(int.MaxValue);
    }
  }
}
