/*
 * Maps the Dashboard entity onto its table for Entity Framework, with all table, schema and column
 * names obtained from the resolver. The database generates the Id on insert and EF reads it back,
 * so callers leave it unset. Each dashboard is tied to a user by UserId and keeps its tiles in a
 * single column.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class DashboardConfiguration : EntityTypeConfiguration<Dashboard>
    {
        public DashboardConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_Dashboards"), resolver.ResolveSchema("dbo", "CIM_Dashboards"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Dashboards")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            Property(x => x.UserId).HasColumnName(resolver.ResolveColumnName("UserId", "CIM_Dashboards")).IsRequired();
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_Dashboards")).IsRequired().HasMaxLength(255);
            // Tiles has no length cap, while Name above is limited to 255 characters.
            Property(x => x.Tiles).HasColumnName(resolver.ResolveColumnName("Tiles", "CIM_Dashboards")).IsRequired().IsMaxLength(); ;
            // IsDefault and IsShared are both required, so every row stores an explicit true or
            // false rather than null.
            Property(x => x.IsDefault).HasColumnName(resolver.ResolveColumnName("IsDefault", "CIM_Dashboards")).IsRequired();
            Property(x => x.IsShared).HasColumnName(resolver.ResolveColumnName("IsShared", "CIM_Dashboards")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Dashboards")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Dashboards")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Dashboards")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Dashboards")).IsOptional();
        }

    }
}
