/*
 * Maps the ViewTemplateAccessRight model to its table with Entity Framework's fluent API, and the
 * constructor does all the work. Every table, schema and column name goes through the injected
 * INameResolver, whose results are the names Entity Framework uses. Each row belongs to one view
 * template and may carry a group name.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplateAccessRightConfiguration : EntityTypeConfiguration<ViewTemplateAccessRight>
    {
        public ViewTemplateAccessRightConfiguration(INameResolver resolver)
        {
            // The table name and the default schema dbo are resolved rather than used as written,
            // so the physical names come from the resolver.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplateAccessRights"), resolver.ResolveSchema("dbo", "CIM_ViewTemplateAccessRights"));
            HasKey(x => x.Id);

            // Id is the key, and the database generates it on insert.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplateAccessRights"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.ViewTemplateId)
                .HasColumnName(resolver.ResolveColumnName("ViewTemplateId", "CIM_ViewTemplateAccessRights"))
                .IsRequired();

            // GroupName may be null. When it is set, it is capped at 24 characters.
            Property(x => x.GroupName)
                .HasColumnName(resolver.ResolveColumnName("GroupName", "CIM_ViewTemplateAccessRights"))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplateAccessRights"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplateAccessRights"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplateAccessRights"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplateAccessRights"))
                .IsOptional();

            // The required parent ViewTemplate is linked through ViewTemplateId. With cascade
            // delete off, deleting a template does not remove its access-right rows along with it.
            HasRequired(a => a.ViewTemplate)
                    .WithMany(b => b.ViewTemplateAccessRights)
                    .HasForeignKey(c => c.ViewTemplateId)
                    .WillCascadeOnDelete(false);
        }
    }
}
