/*
 * Maps UserField onto CIM_UserFields through INameResolver, with an identity Id, a required
 * UserId, FieldId and FriendlyFieldName, audit columns, and a required link to Field.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
  public class UserFieldConfiguration : EntityTypeConfiguration<UserField>
  {
    public UserFieldConfiguration(INameResolver resolver)
    {
      ToTable(resolver.ResolveTableName("CIM_UserFields"),
        resolver.ResolveSchema("dbo", "CIM_UserFields"));
      HasKey(x => x.Id);
      Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_UserFields")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
      // UserId is required but has no relationship configured here, while FieldId serves as the
      // foreign key for Field at the end of the constructor.
      Property(x => x.UserId).HasColumnName(resolver.ResolveColumnName("UserId", "CIM_UserFields")).IsRequired();
      Property(x => x.FieldId).HasColumnName(resolver.ResolveColumnName("FieldId", "CIM_UserFields")).IsRequired();
      Property(x => x.FriendlyFieldName).HasColumnName(resolver.ResolveColumnName("FriendlyFieldName", "CIM_UserFields")).IsRequired().HasMaxLength(255);
      Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_UserFields")).IsRequired();
      Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_UserFields")).IsOptional();
      Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_UserFields")).IsOptional();
      Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_UserFields")).IsOptional();
      // Every UserField must reference a Field through the non-null FieldId; with cascade delete
      // off, deleting a Field does not remove its UserFields.
      HasRequired(a => a.Field).WithMany(b => b.UserFields).HasForeignKey(c => c.FieldId).WillCascadeOnDelete(false);
    }
  }
}
