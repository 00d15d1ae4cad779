/*
 * Maps GroupRole to its table with Entity Framework's fluent API, passing every table, schema and
 * column name through the injected INameResolver rather than fixing it. It declares the key and
 * column rules, then two required relationships: to Role here and to Ogroup in InitializePartial.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.DataAccess.Entities
{
    public class GroupRoleConfiguration : EntityTypeConfiguration<GroupRole>
    {
        public GroupRoleConfiguration(INameResolver resolver) {
        
            // Schema resolution gets "dbo" as its default along with the table name; what comes
            // back is up to the resolver.
            ToTable(resolver.ResolveTableName("CIM_GroupRoles"), resolver.ResolveSchema("dbo","CIM_GroupRoles"));

            HasKey(x => x.Id);

            // Properties

            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName("Id","CIM_GroupRoles"))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // The 24-character limit matches the length of Ogroup's Groupname key that this column
            // links to.
            Property(x => x.GroupName)
                .HasColumnName(resolver.ResolveColumnName("GroupName", "CIM_GroupRoles"))
                .IsRequired()
                .HasMaxLength(24);

            Property(x => x.RoleId)
                .HasColumnName(resolver.ResolveColumnName("RoleId","CIM_GroupRoles"))
                .IsRequired();

            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_GroupRoles"))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName("CreatedBy","CIM_GroupRoles"))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName("UpdatedOn","CIM_GroupRoles"))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_GroupRoles"))
                .IsOptional();

            // Cascade delete is off, so removing a Role does not remove its GroupRole rows through
            // EF.
            HasRequired(a => a.Role)
               .WithMany(b => b.GroupRoles)
               .HasForeignKey(c => c.RoleId)
               .WillCascadeOnDelete(false);

            // Runs last so the Ogroup relationship joins this configuration before the model is
            // built.
            InitializePartial();
        }

        // Foreign keys

        private void InitializePartial()
        {
            // The foreign key column comes from the [ForeignKey("GroupName")] attribute on
            // GroupRole.Ogroup, so no HasForeignKey call is needed.
            HasRequired(x => x.Ogroup)
                .WithMany(x => x.GroupRoles);
        }
    }
}
