/*
 * Maps the ViewTemplate model, the parent of the other view-template tables, with Entity
 * Framework's fluent API, entirely in the constructor. Every table, schema and column name is
 * routed through the injected INameResolver. This mapping declares no relationships of its own.
 * The child configurations link back to it through their ViewTemplateId foreign keys and the
 * collection properties on ViewTemplate.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;
namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplateConfiguration : EntityTypeConfiguration<ViewTemplate>
    {
        public ViewTemplateConfiguration(INameResolver resolver)
        {
            // The resolver decides the physical table name and schema, with dbo passed as the
            // default schema.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplates"), resolver.ResolveSchema("dbo", "CIM_ViewTemplates"));
            HasKey(x => x.Id);

            // Id is the key, and the database generates it, so new templates are saved without
            // one.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplates"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Name is required and capped at 255 characters.
            Property(x => x.Name)
                .HasColumnName(resolver.ResolveColumnName("Name", "CIM_ViewTemplates"))
                .IsRequired()
                .HasMaxLength(255);

            // AllAnalyses may be null, unlike most of the flags below, which are required.
            Property(x => x.AllAnalyses)
                .HasColumnName(resolver.ResolveColumnName("AllAnalyses", "CIM_ViewTemplates"))
                .IsOptional();

            Property(x => x.AutoColDateSetting)
                .HasColumnName(resolver.ResolveColumnName("AutoColDateSetting", "CIM_ViewTemplates"))
                .IsRequired();

            // NotColReasonList is optional and limited to 20 characters.
            Property(x => x.NotColReasonList)
                .HasColumnName(resolver.ResolveColumnName("NotColReasonList", "CIM_ViewTemplates"))
                .IsOptional()
                .HasMaxLength(20);

            // LockNotColPicklist, EveryoneAccess and UseAllAnalysesOnSampleLogin are required, so
            // each needs a value on every row.
            Property(x => x.LockNotColPicklist)
                .HasColumnName(resolver.ResolveColumnName("LockNotColPicklist", "CIM_ViewTemplates"))
                .IsRequired();

            Property(x => x.EveryoneAccess)
                .HasColumnName(resolver.ResolveColumnName("EveryoneAccess", "CIM_ViewTemplates"))
                .IsRequired();

            Property(x => x.UseAllAnalysesOnSampleLogin)
                .HasColumnName(resolver.ResolveColumnName("UseAllAnalysesOnSampleLogin", "CIM_ViewTemplates"))
                .IsRequired();

            // IsDefault may be null.
            Property(x => x.IsDefault)
                .HasColumnName(resolver.ResolveColumnName("IsDefault", "CIM_ViewTemplates"))
                .IsOptional();

            // CreatedOn is required, and the other audit columns that follow may be null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplates"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplates"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplates"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplates"))
                .IsOptional();

            // AllowSampleCreation, LimitLocationCodes, AllowChangingDefaultAnlList and
            // EnableAttachmentsSync are all required columns.
            Property(x => x.AllowSampleCreation)
                .HasColumnName(resolver.ResolveColumnName("AllowSampleCreation", "CIM_ViewTemplates"))
                .IsRequired();

            Property(x => x.LimitLocationCodes)
                .HasColumnName(resolver.ResolveColumnName("LimitLocationCodes", "CIM_ViewTemplates"))
                .IsRequired();

            Property(x => x.AllowChangingDefaultAnlList)
                .HasColumnName(resolver.ResolveColumnName("AllowChangingDefaultAnlList", "CIM_ViewTemplates"))
                .IsRequired();

            Property(x => x.EnableAttachmentsSync)
                .HasColumnName(resolver.ResolveColumnName("EnableAttachmentsSync", "CIM_ViewTemplates"))
                .IsRequired();
        }
    }
}
