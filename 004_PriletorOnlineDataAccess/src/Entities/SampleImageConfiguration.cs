/*
 * Maps SampleImage onto the logical table CIM_SampleImages and ties each image to a required
 * Upload through UploadId. Names pass through INameResolver as in the sibling mappings. Id is a
 * database identity. SampleId holds a sample number with the same seven-character cap as
 * Sample.Sampno, but this file configures no relationship to Sample.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class SampleImageConfiguration : EntityTypeConfiguration<SampleImage>
    {
        public SampleImageConfiguration(INameResolver resolver)
        {
            const string tableName = "CIM_SampleImages";

            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            HasKey(x => x.Id);

            Property(x => x.Id)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.Id), tableName))
                .IsRequired()
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // SampleId is required and capped at 7 to match Sampno, but with no relationship
            // mapped, the database does not check that the sample exists.
            Property(x => x.SampleId)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.SampleId), tableName))
                .IsRequired()
                .HasMaxLength(7);

            Property(x => x.UploadId)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.UploadId), tableName))
                .IsRequired();

            Property(x => x.CreatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.CreatedOn), tableName))
                .IsRequired();

            Property(x => x.CreatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.CreatedBy), tableName))
                .IsOptional();

            Property(x => x.UpdatedOn)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.UpdatedOn), tableName))
                .IsOptional();

            Property(x => x.UpdatedBy)
                .HasColumnName(resolver.ResolveColumnName(nameof(SampleImage.UpdatedBy), tableName))
                .IsOptional();


            // Each image must have an Upload, and an Upload exposes its images through
            // SampleImages. With cascade delete off, deleting an Upload that still has images is
            // refused by the foreign key unless the images are removed or repointed first.
            HasRequired(a => a.Upload)
                .WithMany(b => b.SampleImages)
                .HasForeignKey(c => c.UploadId)
                .WillCascadeOnDelete(false);
        }
    }
}
