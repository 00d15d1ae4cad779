/*
 * Maps the ViewTemplateLocOwner model to its table with Entity Framework's fluent API, inside the
 * constructor. The injected INameResolver supplies the table, schema and column names. Each row
 * links one owner value to a view template, alongside the shared audit columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;
namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplateLocOwnerConfiguration : EntityTypeConfiguration<ViewTemplateLocOwner>
    {
        public ViewTemplateLocOwnerConfiguration(INameResolver resolver)
        {
            // The table name and the default schema dbo are resolved rather than used directly.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplateLocOwners"), resolver.ResolveSchema("dbo", "CIM_ViewTemplateLocOwners"));
            HasKey(x => x.Id);

            // Id is the key, and the database fills it on insert.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplateLocOwners"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.ViewTemplateId)
                .HasColumnName(resolver.ResolveColumnName("ViewTemplateId", "CIM_ViewTemplateLocOwners"))
                .IsRequired();

            // The property Lsampowner maps to the logical column LSAMPOWNER, so renaming the
            // property leaves the column unchanged. The value is required and capped at 24
            // characters.
            Property(x => x.Lsampowner)
                .HasColumnName(resolver.ResolveColumnName("LSAMPOWNER", "CIM_ViewTemplateLocOwners"))
                .IsRequired()
                .HasMaxLength(24);

            // CreatedOn is required, while CreatedBy, UpdatedOn and UpdatedBy may be null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplateLocOwners"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplateLocOwners"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplateLocOwners"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplateLocOwners"))
                .IsOptional();

            // The required parent ViewTemplate is linked through ViewTemplateId. Without cascade
            // delete, these rows are not deleted together with their template.
            HasRequired(a => a.ViewTemplate)
                    .WithMany(b => b.ViewTemplateLocOwners)
                    .HasForeignKey(c => c.ViewTemplateId)
                    .WillCascadeOnDelete(false);
        }
    }
}
