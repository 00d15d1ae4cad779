/*
 * Maps the ViewTemplatePageField model, which joins a view template to a page field, with Entity
 * Framework's fluent API in the constructor. All names go through the injected INameResolver. The
 * mapping gives the model two required parents, PageField and ViewTemplate, with cascade delete
 * off for both. It also carries per-field picklist, lock, read-only, ordering and required
 * settings.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplatePageFieldConfiguration : EntityTypeConfiguration<ViewTemplatePageField>
    {
        public ViewTemplatePageFieldConfiguration(INameResolver resolver)
        {
            // The resolver supplies the physical table name and schema, with dbo as the default
            // schema.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplatePageFields"), resolver.ResolveSchema("dbo", "CIM_ViewTemplatePageFields"));
            HasKey(x => x.Id);

            // Id is the key, and the database generates it on insert.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplatePageFields"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.ViewTemplateId)
                .HasColumnName(resolver.ResolveColumnName("ViewTemplateId", "CIM_ViewTemplatePageFields"))
                .IsRequired();

            Property(x => x.PageFieldId)
                .HasColumnName(resolver.ResolveColumnName("PageFieldId", "CIM_ViewTemplatePageFields"))
                .IsRequired();

            // Picklist may be null and is limited to 20 characters.
            Property(x => x.Picklist)
                .HasColumnName(resolver.ResolveColumnName("Picklist", "CIM_ViewTemplatePageFields"))
                .IsOptional()
                .HasMaxLength(20);

            // UseDefaultPicklist and IsLocked are required, whereas LockPicklist, IsReadOnly,
            // OrderNumber and IsRequired may be null.
            Property(x => x.UseDefaultPicklist)
                .HasColumnName(resolver.ResolveColumnName("UseDefaultPicklist", "CIM_ViewTemplatePageFields"))
                .IsRequired();

            Property(x => x.LockPicklist)
                .HasColumnName(resolver.ResolveColumnName("LockPicklist", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            Property(x => x.IsReadOnly)
                .HasColumnName(resolver.ResolveColumnName("IsReadOnly", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            Property(x => x.IsLocked)
                .HasColumnName(resolver.ResolveColumnName("IsLocked", "CIM_ViewTemplatePageFields"))
                .IsRequired();

            Property(x => x.OrderNumber)
                .HasColumnName(resolver.ResolveColumnName("OrderNumber", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            // CreatedOn is required, while the remaining audit columns may be null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplatePageFields"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            // The lambda selects the model property named IsRequired, and IsOptional then lets
            // that column hold null.
            Property(x => x.IsRequired)
                .HasColumnName(resolver.ResolveColumnName("IsRequired", "CIM_ViewTemplatePageFields"))
                .IsOptional();

            // Each row requires an existing PageField through PageFieldId. Cascade delete is off,
            // so deleting a page field does not remove these rows along with it.
            HasRequired(a => a.PageField)
                    .WithMany(b => b.ViewTemplatePageFields)
                    .HasForeignKey(c => c.PageFieldId)
                    .WillCascadeOnDelete(false);

            // Each row also requires a parent ViewTemplate through ViewTemplateId, again without
            // cascade delete. A row therefore depends on both parents.
            HasRequired(a => a.ViewTemplate)
                    .WithMany(b => b.ViewTemplatePageFields)
                    .HasForeignKey(c => c.ViewTemplateId)
                    .WillCascadeOnDelete(false);
        }
    }
}
