/*
 * Maps the ViewTemplateAnalysesCode model to its table with Entity Framework's fluent API,
 * entirely inside the constructor. Table, schema and column names are looked up through the
 * injected INameResolver instead of being fixed. Each row links one view template to an analysis
 * code, with a required order number and a sample-login flag, plus the shared audit columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Models;
namespace Priletor.Online.DataAccess.Entities
{
    public class ViewTemplateAnalysesCodeConfiguration : EntityTypeConfiguration<ViewTemplateAnalysesCode>
    {
        public ViewTemplateAnalysesCodeConfiguration(INameResolver resolver)
        {
            // The resolver turns the logical table name and the default schema dbo into the names
            // Entity Framework actually targets.
            ToTable(resolver.ResolveTableName("CIM_ViewTemplateAnalysesCodes"), resolver.ResolveSchema("dbo", "CIM_ViewTemplateAnalysesCodes"));
            HasKey(x => x.Id);

            // Id is the key, and the database generates it on insert.
            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id", "CIM_ViewTemplateAnalysesCodes"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(x => x.ViewTemplateId)
                .HasColumnName(resolver.ResolveColumnName("ViewTemplateId", "CIM_ViewTemplateAnalysesCodes"))
                .IsRequired();

            // ACode is required and limited to 24 characters in the model.
            Property(x => x.ACode)
                .HasColumnName(resolver.ResolveColumnName("ACode", "CIM_ViewTemplateAnalysesCodes"))
                .IsRequired()
                .HasMaxLength(24);

            // OrderNumber and ForSampleLogin are both required, so every row must carry a value
            // for each.
            Property(x => x.OrderNumber)
                .HasColumnName(resolver.ResolveColumnName("OrderNumber", "CIM_ViewTemplateAnalysesCodes"))
                .IsRequired();

            Property(x => x.ForSampleLogin)
                .HasColumnName(resolver.ResolveColumnName("ForSampleLogin", "CIM_ViewTemplateAnalysesCodes"))
                .IsRequired();

            // CreatedOn is required, while CreatedBy, UpdatedOn and UpdatedBy may be null.
            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ViewTemplateAnalysesCodes"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ViewTemplateAnalysesCodes"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ViewTemplateAnalysesCodes"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ViewTemplateAnalysesCodes"))
                .IsOptional();

            // Each row must reference an existing ViewTemplate through ViewTemplateId. Cascade
            // delete is disabled, so these rows are not removed together with their template.
            HasRequired(a => a.ViewTemplate)
                    .WithMany(b => b.ViewTemplateAnalysesCodes)
                    .HasForeignKey(c => c.ViewTemplateId)
                    .WillCascadeOnDelete(false);
        }
    }
}
