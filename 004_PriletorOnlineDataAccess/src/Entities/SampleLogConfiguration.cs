/*
 * Maps SampleLog onto the logical table CIM_SampleLog, resolving names through INameResolver. Each
 * row has an identity Id and a required ChangedOn time, and records a state against a sample
 * number.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.SqlTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.DataAccess.Entities
{
    public class SampleLogConfiguration : EntityTypeConfiguration<SampleLog>
    {
        public SampleLogConfiguration(INameResolver resolver)
        {
            const string tableName = "CIM_SampleLog";

            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            HasKey(x => x.Id);

            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleLog.Id), tableName))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // SampleId is optional here, unlike in SampleImage, so a log row can exist without any
            // sample number; the cap of 7 matches Sampno.
            Property(x => x.SampleId)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleLog.SampleId), tableName))
                .IsOptional()
                .HasMaxLength(7);

            // Up to 50 characters, the same cap as Sample's CURRENT_STATE column, so a state
            // copied from a sample always fits.
            Property(x => x.CurrentState)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleLog.CurrentState), tableName))
                .IsOptional()
                .HasMaxLength(50);

            Property(x => x.ChangedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleLog.ChangedOn), tableName))
                .IsRequired();
        }
    }
}
