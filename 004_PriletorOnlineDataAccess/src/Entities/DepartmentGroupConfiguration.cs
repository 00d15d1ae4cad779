/*
 * Maps the DepartmentGroup entity to its table through the resolver: a database-generated Id, a
 * required DepartmentId and an optional group name.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class DepartmentGroupConfiguration : EntityTypeConfiguration<DepartmentGroup>
    {
        public DepartmentGroupConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_DepartmentGroups"), resolver.ResolveSchema("dbo", "CIM_DepartmentGroups"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_DepartmentGroups")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // Only the column is mapped for DepartmentId; this class configures no navigation or
            // foreign key for it.
            Property(x => x.DepartmentId).HasColumnName(resolver.ResolveColumnName("DepartmentId", "CIM_DepartmentGroups")).IsRequired();
            // GroupName may be null and holds at most 24 characters, the same width as GroupName
            // in the group template table.
            Property(x => x.GroupName).HasColumnName(resolver.ResolveColumnName("GroupName", "CIM_DepartmentGroups")).IsOptional().HasMaxLength(24);
        }

    }
}
