/*
 * Maps Upload onto CIM_Uploads through INameResolver and ties each upload to exactly one
 * UploadType. Name, UploadTypeId and CreatedOn are required, while Path, Extension, Length and the
 * other audit columns may be null.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UploadConfiguration : EntityTypeConfiguration<Upload>
  {
    public UploadConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_Uploads"),
        resolver.ResolveSchema("dbo", "CIM_Uploads"));
      HasKey(x => x.Id);
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Uploads")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
      Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Uploads")).IsRequired().HasMaxLength(255);
      // Path and Extension are optional and capped at 255 and 50 characters, so an upload can be
      // stored with only a Name and its type.
      Property(x => x.Path).HasColumnName(resolver.ResolveColumnName("Path", "CIM_Uploads")).IsOptional().HasMaxLength(255);
      Property(x => x.Extension).HasColumnName(resolver.ResolveColumnName("Extension", "CIM_Uploads")).IsOptional().HasMaxLength(50);
      Property(x => x.Length).HasColumnName(resolver.ResolveColumnName("Length", "CIM_Uploads")).IsOptional();
      Property(x => x.UploadTypeId).HasColumnName(resolver.ResolveColumnName("UploadTypeId", "CIM_Uploads")).IsRequired();
      Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Uploads")).IsRequired();
      Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Uploads")).IsOptional();
      Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Uploads")).IsOptional();
      Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Uploads")).IsOptional();
      // HasRequired makes UploadTypeId a non-null foreign key, so every upload must point to an
      // upload type; with cascade delete off, deleting an UploadType does not delete its Uploads.
      HasRequired(a => a.UploadType).WithMany(b => b.Uploads).HasForeignKey(c => c.UploadTypeId).WillCascadeOnDelete(false);
    }
  }
}
