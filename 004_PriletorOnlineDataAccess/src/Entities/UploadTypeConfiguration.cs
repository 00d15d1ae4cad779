/*
 * Maps UploadType onto CIM_UploadTypes through INameResolver, with an identity Id, a required
 * Name, a required Extensions column and the usual audit columns. The Uploads that point to it are
 * configured from the Upload side.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UploadTypeConfiguration : EntityTypeConfiguration<UploadType>
  {
    public UploadTypeConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_UploadTypes"),
        resolver.ResolveSchema("dbo", "CIM_UploadTypes"));
      HasKey(x => x.Id);
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_UploadTypes")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
      Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_UploadTypes")).IsRequired().HasMaxLength(255);
      // Extensions is a single required column of up to 2000 characters, so whatever it holds for
      // one type must fit in that one value.
      Property(x => x.Extensions).HasColumnName(resolver.ResolveColumnName("Extensions", "CIM_UploadTypes")).IsRequired().HasMaxLength(2000);
      Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_UploadTypes")).IsRequired();
      Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_UploadTypes")).IsOptional();
      Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_UploadTypes")).IsOptional();
      Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_UploadTypes")).IsOptional();
    }
  }
}
