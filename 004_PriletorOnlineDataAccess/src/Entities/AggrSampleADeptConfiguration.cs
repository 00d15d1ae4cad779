using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Maps the sample-to-analysis-department pairs that the sample service job keeps in
    /// CIM_AggrSampleADept; a null department stands for analyses without one.
    /// </summary>
    public class AggrSampleADeptConfiguration : EntityTypeConfiguration<AggrSampleADept>
    {
        public AggrSampleADeptConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_AggrSampleADept"), resolver.ResolveSchema("dbo", "CIM_AggrSampleADept"));

            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_AggrSampleADept")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            Property(x => x.Sampno).HasColumnName(resolver.ResolveColumnName("Sampno", "CIM_AggrSampleADept")).IsRequired().HasMaxLength(7);
            Property(x => x.DepartmentId).HasColumnName(resolver.ResolveColumnName("DepartmentId", "CIM_AggrSampleADept")).IsOptional();
        }
    }
}
