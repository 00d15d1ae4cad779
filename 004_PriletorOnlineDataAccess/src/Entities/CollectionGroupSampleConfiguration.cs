/*
 * Maps the CollectionGroupSample entity onto its table with Entity Framework's fluent API, taking
 * every table, schema and column name from the resolver rather than using the literal strings. The
 * key is the pair of group id and sample number. The database generates neither value, so both
 * must be set before an insert. Each row depends on one CollectionGroup and one Sample through
 * those two key columns.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class CollectionGroupSampleConfiguration : EntityTypeConfiguration<CollectionGroupSample>
    {
        public CollectionGroupSampleConfiguration(INameResolver resolver)
        {
            // ToTable takes the table name first and the schema second, and the schema lookup is
            // given "dbo" together with the table name.
            ToTable(resolver.ResolveTableName("CIM_CollectionGroupSamples"), resolver.ResolveSchema("dbo", "CIM_CollectionGroupSamples"));

            // composite primary keys
            HasKey(x => new { x.CollectionGroupId, x.SampNo });

            // primary key allocation
            Property(x => x.CollectionGroupId).HasColumnName(resolver.ResolveColumnName("CollectionGroupId", "CIM_CollectionGroupSamples")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            // SampNo is both part of the key and the foreign key to Sample, so its 7-character
            // width must fit the sample keys it points to. The key order above, group id then
            // sample number, is the order in which lookups such as Find take key values.
            Property(x => x.SampNo).HasColumnName(resolver.ResolveColumnName("SampNo", "CIM_CollectionGroupSamples")).IsRequired().HasMaxLength(7).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

            Property(x => x.SampOrder).HasColumnName(resolver.ResolveColumnName("SampOrder", "CIM_CollectionGroupSamples")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_CollectionGroupSamples")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_CollectionGroupSamples")).IsRequired();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_CollectionGroupSamples")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_CollectionGroupSamples")).IsOptional();
            Property(x => x.Report).HasColumnName(resolver.ResolveColumnName("Report", "CIM_CollectionGroupSamples")).IsOptional().HasMaxLength(255);
            Property(x => x.CollectionStatus).HasColumnName(resolver.ResolveColumnName("CollectionStatus", "CIM_CollectionGroupSamples")).IsRequired();

            // Relationships
            HasRequired(a => a.CollectionGroup).WithMany(b => b.CollectionGroupSamples).HasForeignKey(c => c.CollectionGroupId).WillCascadeOnDelete(false);
            // No cascade setting is given for this link, so EF's conventions decide it, and they
            // cascade required relationships by default. The CollectionGroup link above turns
            // cascading off, so a group's rows here must be removed before the group itself.
            HasRequired(a => a.Sample).WithMany(b => b.CollectionGroupSamples).HasForeignKey(c => c.SampNo);
        }

    }
}
