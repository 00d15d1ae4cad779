/*
 * Maps the Department entity to its table through the resolver, with a database-generated Id and
 * one required name column of up to 24 characters.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class DepartmentConfiguration : EntityTypeConfiguration<Department>
    {
        public DepartmentConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_Departments"), resolver.ResolveSchema("dbo", "CIM_Departments"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Departments")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // The property is named Department_ because a C# member cannot have the same name as
            // its enclosing type. The column itself is still resolved from "Department".
            Property(x => x.Department_).HasColumnName(resolver.ResolveColumnName("Department", "CIM_Departments")).IsRequired().HasMaxLength(24);
        }

    }
}
