/*
 * Maps UserExtension onto CIM_UserExtensions through INameResolver. It has an Id the application
 * supplies, an optional DefaultPhoto string, an optional link to an Upload, a required
 * HasDefaultCustomViews flag and audit columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UserExtensionConfiguration : EntityTypeConfiguration<UserExtension>
  {
    public UserExtensionConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_UserExtensions"),
        resolver.ResolveSchema("dbo", "CIM_UserExtensions"));
      HasKey(x => x.Id);
      // Unlike most Ids in these mappings, this one uses DatabaseGeneratedOption.None, so callers
      // must set Id before inserting and the database will not assign one.
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_UserExtensions")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
      Property(x => x.DefaultPhoto).HasColumnName(resolver.ResolveColumnName("DefaultPhoto", "CIM_UserExtensions")).IsOptional().HasMaxLength(255);
      Property(x => x.UploadId).HasColumnName(resolver.ResolveColumnName("UploadId", "CIM_UserExtensions")).IsOptional();
      Property(x => x.HasDefaultCustomViews).HasColumnName(resolver.ResolveColumnName("HasDefaultCustomViews", "CIM_UserExtensions")).IsRequired();
      Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_UserExtensions")).IsRequired();
      Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_UserExtensions")).IsOptional();
      Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_UserExtensions")).IsOptional();
      Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_UserExtensions")).IsOptional();
      // UploadId is optional, so a user extension may have no Upload; with cascade delete off,
      // deleting an Upload does not delete the extensions that point to it.
      HasOptional(a => a.Upload).WithMany(b => b.UserExtensions).HasForeignKey(c => c.UploadId).WillCascadeOnDelete(false);
    }
  }
}
