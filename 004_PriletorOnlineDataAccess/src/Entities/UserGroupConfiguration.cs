/*
 * Maps UserGroup onto CIM_UserGroups through INameResolver. It is keyed by a UserId the caller
 * supplies, so each user has at most one row, with an optional GroupName of up to 24 characters.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UserGroupConfiguration : EntityTypeConfiguration<UserGroup>
  {
    public UserGroupConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_UserGroups"),
        resolver.ResolveSchema("dbo", "CIM_UserGroups"));
      HasKey(x => x.UserId);
      Property(x => x.UserId).HasColumnName(resolver.ResolveColumnName("UserId", "CIM_UserGroups")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
      Property(x => x.GroupName).HasColumnName(resolver.ResolveColumnName("GroupName", "CIM_UserGroups")).IsOptional().HasMaxLength(24);
    }
  }
}
