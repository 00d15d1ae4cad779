/*
 * Maps Permission onto the CIM_Permissions table through Entity Framework's fluent API, tying each
 * row to one role and one user interface item. Table, schema and column names all pass through the
 * injected resolver during construction, each time with the same table string as context.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class PermissionConfiguration : EntityTypeConfiguration<Permission>
    {
        public PermissionConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_Permissions"), resolver.ResolveSchema("dbo", "CIM_Permissions"));
            HasKey(x => x.Id);

            // Identity lets the database assign Id on insert, and Entity Framework reads the new
            // value back after saving, so an Id set in code beforehand is not sent.
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Permissions")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.UserInterfaceItemId).HasColumnName(resolver.ResolveColumnName("UserInterfaceItemId", "CIM_Permissions")).IsRequired();
            Property(x => x.RoleId).HasColumnName(resolver.ResolveColumnName("RoleId", "CIM_Permissions")).IsRequired();
            Property(x => x.AccessTypeId).HasColumnName(resolver.ResolveColumnName("AccessTypeId", "CIM_Permissions")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Permissions")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Permissions")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Permissions")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Permissions")).IsOptional();

            // This is a required one-to-many link: RoleId can never be null, and Role.Permissions
            // is the inverse side. Cascade is off, so a role that still has permissions must have
            // them removed first, or the database rejects the delete.
            this.HasRequired(a => a.Role)
                .WithMany(b => b.Permissions)
                .HasForeignKey(c => c.RoleId).WillCascadeOnDelete(false);

            this.HasRequired(a => a.UserInterfaceItem)
                .WithMany(b => b.Permissions)
                .HasForeignKey(c => c.UserInterfaceItemId).WillCascadeOnDelete(false);
        }
    }
}
