/*
 * Maps the ViewTemplateADept model to its table with Entity Framework's fluent API, and all the
 * work happens in the constructor. Every table, schema and column name is passed through the
 * injected INameResolver, and the values it returns are what Entity Framework uses. The mapping
 * sets a database-generated key, required and optional columns, and a required link to the parent
 * view template.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplateADeptConfiguration : EntityTypeConfiguration<ViewTemplateADept>
    {
        public ViewTemplateADeptConfiguration(INameResolver resolver)
        {
            // The logical table name and the default schema dbo go to the resolver, so the
            // physical table and schema can differ from these literals.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplateADept"), resolver.ResolveSchema("dbo", "CIM_ViewTemplateADept"));
            HasKey(x => x.Id);

            // The database fills Id on insert, so callers should leave it unset on new rows.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplateADept"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.ViewTemplateId)
                .HasColumnName(resolver.ResolveColumnName("ViewTemplateId", "CIM_ViewTemplateADept"))
                .IsRequired();

            // Department must be present and is capped at 24 characters in the model.
            Property(x => x.Department)
                .HasColumnName(resolver.ResolveColumnName("Department", "CIM_ViewTemplateADept"))
                .IsRequired()
                .HasMaxLength(24);

            Property(x => x.ForSampleLogin)
                .HasColumnName(resolver.ResolveColumnName("ForSampleLogin", "CIM_ViewTemplateADept"))
                .IsRequired();

            // CreatedOn is the only required audit column, and CreatedBy, UpdatedOn and UpdatedBy
            // may hold null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplateADept"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplateADept"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplateADept"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplateADept"))
                .IsOptional();

            // Each row needs a parent ViewTemplate through ViewTemplateId. Cascade delete is off,
            // so Entity Framework will not remove these rows when their template is deleted.
            HasRequired(a => a.ViewTemplate)
                    .WithMany(b => b.ViewTemplateADepts)
                    .HasForeignKey(c => c.ViewTemplateId)
                    .WillCascadeOnDelete(false);
        }
    }
}
