/*
 * Maps ProductDocument onto CIM_ProductDocuments, where each row joins one product, one document
 * type and one upload and carries an order number. The three relationships below are all required
 * one-to-many links with cascade delete turned off, and every physical name is resolved through
 * the injected resolver at construction.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ProductDocumentConfiguration : EntityTypeConfiguration<ProductDocument>
    {
        public ProductDocumentConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_ProductDocuments"), resolver.ResolveSchema("dbo", "CIM_ProductDocuments"));
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_ProductDocuments")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.DocumentTypeId).HasColumnName(resolver.ResolveColumnName("DocumentTypeId", "CIM_ProductDocuments")).IsRequired();
            Property(x => x.UploadId).HasColumnName(resolver.ResolveColumnName("UploadId", "CIM_ProductDocuments")).IsRequired();
            Property(x => x.ProductId).HasColumnName(resolver.ResolveColumnName("ProductId", "CIM_ProductDocuments")).IsRequired();
            // OrderNumber is a plain required column, and this mapping adds no index or uniqueness
            // rule on it.
            Property(x => x.OrderNumber).HasColumnName(resolver.ResolveColumnName("OrderNumber", "CIM_ProductDocuments")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ProductDocuments")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ProductDocuments")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ProductDocuments")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ProductDocuments")).IsOptional();

            // Each of these three links makes its foreign key non-nullable, so a document cannot
            // be saved without a document type, a product and an upload to point at.
            this.HasRequired(a => a.DocumentType)
                .WithMany(b => b.ProductDocuments)
                .HasForeignKey(c => c.DocumentTypeId).WillCascadeOnDelete(false);

            this.HasRequired(a => a.Product)
                .WithMany(b => b.ProductDocuments)
                .HasForeignKey(c => c.ProductId).WillCascadeOnDelete(false);

            // Because cascade is off on every link, the database refuses to delete a product,
            // document type or upload that is still referenced here until the document rows are
            // deleted first.
            this.HasRequired(a => a.Upload)
                .WithMany(b => b.ProductDocuments)
                .HasForeignKey(c => c.UploadId).WillCascadeOnDelete(false);
        }
    }
}
