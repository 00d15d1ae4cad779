/*
 * Maps Role onto CIM_Roles, with a required name, active and system flags, and the usual audit
 * columns. Its Permissions collection is configured from the permission side, so no relationship
 * is declared here.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class RoleConfiguration : EntityTypeConfiguration<Role>
    {
        public RoleConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_Roles"), resolver.ResolveSchema("dbo", "CIM_Roles"));
            HasKey(x => x.Id);

            // Id is an identity column that the database assigns when the role is inserted.
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Roles")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // Name is required and capped at 255 characters, and nothing here makes it unique.
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Roles")).IsRequired().HasMaxLength(255);
            Property(x => x.IsActive).HasColumnName(resolver.ResolveColumnName("IsActive", "CIM_Roles")).IsRequired();
            // Both flags are plain non-null columns, and this mapping attaches no behaviour to
            // them.
            Property(x => x.IsSystem).HasColumnName(resolver.ResolveColumnName("IsSystem", "CIM_Roles")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Roles")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Roles")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Roles")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Roles")).IsOptional();
        }
    }
}
