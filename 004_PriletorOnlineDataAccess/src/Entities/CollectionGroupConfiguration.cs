/*
 * Maps CollectionGroup to CIM_CollectionGroups for Entity Framework, passing each table, schema
 * and column name through the given resolver, and links each group to an optional owning Userhead
 * through OwnerId.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Maps collection groups; an owner, when set, is a USERHEAD user.
    /// </summary>
    public class CollectionGroupConfiguration : EntityTypeConfiguration<CollectionGroup>
    {
        public CollectionGroupConfiguration(INameResolver resolver)
        {
            // The resolver receives the default schema "dbo" together with the table name and
            // returns the schema that is used.
            ToTable(resolver.ResolveTableName("CIM_CollectionGroups"), resolver.ResolveSchema("dbo", "CIM_CollectionGroups"));

            HasKey(x => x.Id);

            // Id is database-generated, so new groups are inserted without an Id and get the
            // generated value after SaveChanges.
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_CollectionGroups")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // Name is required, but no maximum length is configured for it here.
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_CollectionGroups")).IsRequired();
            Property(x => x.Description).HasColumnName(resolver.ResolveColumnName("Description", "CIM_CollectionGroups")).IsOptional();
            // OwnerId is the optional foreign key to Userhead, so a null value means the group has
            // no owner. Deleting a user does not cascade to the groups it owns.
            Property(x => x.OwnerId).HasColumnName(resolver.ResolveColumnName("OwnerId", "CIM_CollectionGroups")).IsOptional();
            Property(x => x.Report).HasColumnName(resolver.ResolveColumnName("Report", "CIM_CollectionGroups")).IsOptional();
            // CreatedOn is required and not generated by the database, so callers must set it
            // before saving.
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_CollectionGroups")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_CollectionGroups")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_CollectionGroups")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_CollectionGroups")).IsOptional();

            // Relationships
            HasOptional(a => a.Userhead).WithMany(b => b.CollectionGroups).HasForeignKey(c => c.OwnerId).WillCascadeOnDelete(false);
        }
    }
}
