/*
 * Maps Sysmgr onto the SYSMGR table through INameResolver. The key is the string Sysmgropt rather
 * than a generated number, and every value and type column is optional.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class SysmgrConfiguration : EntityTypeConfiguration<Sysmgr>
  {
    public SysmgrConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("SYSMGR"),
        resolver.ResolveSchema("dbo", "SYSMGR"));
      HasKey(x => x.Sysmgropt);
      // With no database generation, each new row must carry its own Sysmgropt of at most 100
      // characters, and two rows with the same value conflict on the key.
      Property(x => x.Sysmgropt).HasColumnName(resolver.ResolveColumnName("SYSMGROPT", "SYSMGR")).IsRequired().HasMaxLength(100).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
      Property(x => x.Sysmgrval).HasColumnName(resolver.ResolveColumnName("SYSMGRVAL", "SYSMGR")).IsOptional().HasMaxLength(100);
      Property(x => x.Sysmgrlval).HasColumnName(resolver.ResolveColumnName("SYSMGRLVAL", "SYSMGR")).IsOptional();
      Property(x => x.Sysmgrbval).HasColumnName(resolver.ResolveColumnName("SYSMGRBVAL", "SYSMGR")).IsOptional();
      Property(x => x.Sysfieldtype).HasColumnName(resolver.ResolveColumnName("SYSFIELDTYPE", "SYSMGR")).IsOptional().HasMaxLength(2);
      Property(x => x.HSec).HasColumnName(resolver.ResolveColumnName("hSec", "SYSMGR")).IsOptional();
    }
  }
}
