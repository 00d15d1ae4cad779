/*
 * Maps the VendorProductsUpload entity onto the CIM_VendorProductsUploads table through the
 * INameResolver. Each row links one Upload to one VendorProduct under one DocumentType, with an
 * order number. All three links are required and have cascade delete off. Deleting an upload, a
 * vendor product or a document type that rows here still point at is therefore refused by the
 * database.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.Spatial;

namespace Priletor.Online.DataAccess.Entities
{
	public class VendorProductsUploadConfiguration : EntityTypeConfiguration<VendorProductsUpload>
	{
		public VendorProductsUploadConfiguration(INameResolver resolver)
		{
			ToTable(resolver.ResolveTableName(@"CIM_VendorProductsUploads"), resolver.ResolveSchema(@"dbo", @"CIM_VendorProductsUploads"));
			HasKey(x => x.Id);

			// Primary Key
			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName(@"Id", @"CIM_VendorProductsUploads"))
				.IsRequired()
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);

			// Properties
			Property(x => x.UploadId)
				.HasColumnName(resolver.ResolveColumnName(@"UploadId", @"CIM_VendorProductsUploads"))
				.IsRequired();
			// DocumentTypeId, VendorProductId and UploadId are all NOT NULL foreign keys, so a row
			// can only be saved once all three targets exist.
			Property(x => x.DocumentTypeId)
				.HasColumnName(resolver.ResolveColumnName(@"DocumentTypeId", @"CIM_VendorProductsUploads"))
				.IsRequired();
			Property(x => x.VendorProductId)
				.HasColumnName(resolver.ResolveColumnName(@"VendorProductId", @"CIM_VendorProductsUploads"))
				.IsRequired();
			// Here OrderNumber is required, so every linked upload must carry a position.
			Property(x => x.OrderNumber)
				.HasColumnName(resolver.ResolveColumnName(@"OrderNumber", @"CIM_VendorProductsUploads"))
				.IsRequired();
			// Only the creation time is mandatory among the audit columns.
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedOn", @"CIM_VendorProductsUploads"))
				.IsRequired();
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedBy", @"CIM_VendorProductsUploads"))
				.IsOptional();
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedOn", @"CIM_VendorProductsUploads"))
				.IsOptional();
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedBy", @"CIM_VendorProductsUploads"))
				.IsOptional();

			// Foreign Keys
			HasRequired(a => a.DocumentType)
				.WithMany(b => b.VendorProductsUploads)
				.HasForeignKey(c => c.DocumentTypeId)
				.WillCascadeOnDelete(false);
			// Each row also appears in its Upload's VendorProductsUploads collection, so
			// navigating from an upload reaches its vendor product links.
			HasRequired(a => a.Upload)
				.WithMany(b => b.VendorProductsUploads)
				.HasForeignKey(c => c.UploadId)
				.WillCascadeOnDelete(false);
			// The VendorProduct side holds a collection of the same name, so one vendor product
			// can gather many uploads, each kept as a separate row.
			HasRequired(a => a.VendorProduct)
				.WithMany(b => b.VendorProductsUploads)
				.HasForeignKey(c => c.VendorProductId)
				.WillCascadeOnDelete(false);
		}
	}
}
