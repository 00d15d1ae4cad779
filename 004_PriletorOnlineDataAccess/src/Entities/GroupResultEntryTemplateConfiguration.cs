/*
 * Maps the GroupResultEntryTemplate entity, which pairs a group name with a template key, onto its
 * table through the resolver. The key is the pair GroupName and TemplateKey. The database
 * generates neither, so the caller must supply both, and a group can hold a given template key
 * only once. Only creation is audited, and no relationship is configured here.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class GroupResultEntryTemplateConfiguration : EntityTypeConfiguration<GroupResultEntryTemplate>
    {
        public GroupResultEntryTemplateConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_GroupResultEntryTemplates"), resolver.ResolveSchema("dbo", "CIM_GroupResultEntryTemplates"));

            // composite primary keys
            HasKey(x => new { x.GroupName, x.TemplateKey });

            // primary key allocation
            Property(x => x.GroupName).HasColumnName(resolver.ResolveColumnName("GroupName", "CIM_GroupResultEntryTemplates")).IsRequired().HasMaxLength(24).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            // The key order is GroupName then TemplateKey, so lookups by key such as Find take the
            // values in that order.
            Property(x => x.TemplateKey).HasColumnName(resolver.ResolveColumnName("TemplateKey", "CIM_GroupResultEntryTemplates")).IsRequired().HasMaxLength(50).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_GroupResultEntryTemplates")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_GroupResultEntryTemplates")).IsOptional();
        }

    }
}
