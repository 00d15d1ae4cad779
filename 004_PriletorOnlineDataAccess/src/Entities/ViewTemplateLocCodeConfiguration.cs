/*
 * Maps the ViewTemplateLocCode model to its table with Entity Framework's fluent API, all within
 * the constructor. Names for the table, schema and columns are resolved through the injected
 * INameResolver. Each row ties one location code to a view template, alongside the shared audit
 * columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;
namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplateLocCodeConfiguration : EntityTypeConfiguration<ViewTemplateLocCode>
    {
        public ViewTemplateLocCodeConfiguration(INameResolver resolver)
        {
            // The resolver turns the logical table name and the default schema dbo into the
            // physical names.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplateLocCodes"), resolver.ResolveSchema("dbo", "CIM_ViewTemplateLocCodes"));
            HasKey(x => x.Id);

            // Id is the key, and the database generates it.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplateLocCodes"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.ViewTemplateId)
                .HasColumnName(resolver.ResolveColumnName("ViewTemplateId", "CIM_ViewTemplateLocCodes"))
                .IsRequired();

            // The property Loccode is mapped to the logical column name LOCCODE, so renaming the
            // property does not change the column. The value is required and at most 24
            // characters.
            Property(x => x.Loccode)
                .HasColumnName(resolver.ResolveColumnName("LOCCODE", "CIM_ViewTemplateLocCodes"))
                .IsRequired()
                .HasMaxLength(24);

            // CreatedOn is required, while the later audit columns may be null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplateLocCodes"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplateLocCodes"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplateLocCodes"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplateLocCodes"))
                .IsOptional();

            // Each row requires a parent ViewTemplate through ViewTemplateId. Cascade delete is
            // off, so deleting a template does not remove these rows along with it.
            HasRequired(a => a.ViewTemplate)
                    .WithMany(b => b.ViewTemplateLocCodes)
                    .HasForeignKey(c => c.ViewTemplateId)
                    .WillCascadeOnDelete(false);
        }
    }
}
