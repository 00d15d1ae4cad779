/*
 * Maps the DeptResultEntryTpl entity, which pairs a department with a template key, onto its table
 * through the resolver. The key is the pair of DepartmentId and TemplateKey. Neither is
 * database-generated, so the caller must supply both, and a department can hold a given key only
 * once. Each row requires its Department, and deleting a department does not cascade to these
 * rows.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class DeptResultEntryTplConfiguration : EntityTypeConfiguration<DeptResultEntryTpl>
    {
        public DeptResultEntryTplConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_DeptResultEntryTpl"), resolver.ResolveSchema("dbo", "CIM_DeptResultEntryTpl"));

            // composite primary keys
            HasKey(x => new { x.DepartmentId, x.TemplateKey });

            // primary key allocation
            Property(x => x.DepartmentId).HasColumnName(resolver.ResolveColumnName("DepartmentId", "CIM_DeptResultEntryTpl")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            // TemplateKey holds at most 50 characters, the same width as TemplateKey in the group
            // template table.
            Property(x => x.TemplateKey).HasColumnName(resolver.ResolveColumnName("TemplateKey", "CIM_DeptResultEntryTpl")).IsRequired().HasMaxLength(50).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_DeptResultEntryTpl")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_DeptResultEntryTpl")).IsOptional();

            // Relationships
            HasRequired(a => a.Department).WithMany(b => b.DeptResultEntryTpls).HasForeignKey(c => c.DepartmentId).WillCascadeOnDelete(false);
        }

    }
}
