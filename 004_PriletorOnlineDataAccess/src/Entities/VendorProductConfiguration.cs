/*
 * Maps the VendorProduct entity onto the CIM_VendorProducts table through the INameResolver. Each
 * row is a product offered by a vendor, and it joins four required lookups: a vendor, a product, a
 * unit and a packaging. It also holds three required quantity columns. All four relationships turn
 * cascade delete off, so a vendor, product, unit or packaging that vendor products still reference
 * cannot be deleted. Those rows must be removed or repointed first.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.Spatial;

namespace Priletor.Online.DataAccess.Entities
{
	public class VendorProductConfiguration : EntityTypeConfiguration<VendorProduct>
	{
		public VendorProductConfiguration(INameResolver resolver)
		{
			ToTable(resolver.ResolveTableName(@"CIM_VendorProducts"), resolver.ResolveSchema(@"dbo", @"CIM_VendorProducts"));
			HasKey(x => x.Id);

			// Primary Key
			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName(@"Id", @"CIM_VendorProducts"))
				.IsRequired()
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);

			// Properties
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName(@"Name", @"CIM_VendorProducts"))
				.IsRequired()
				.HasMaxLength(255);
			// VendorId, ProductId, UnitId and PackageId are all NOT NULL, so every vendor product
			// must name an existing row for each lookup.
			Property(x => x.VendorId)
				.HasColumnName(resolver.ResolveColumnName(@"VendorId", @"CIM_VendorProducts"))
				.IsRequired();
			Property(x => x.ProductId)
				.HasColumnName(resolver.ResolveColumnName(@"ProductId", @"CIM_VendorProducts"))
				.IsRequired();
			Property(x => x.UnitId)
				.HasColumnName(resolver.ResolveColumnName(@"UnitId", @"CIM_VendorProducts"))
				.IsRequired();
			// PackageId is bound to the Packaging navigation by an explicit HasForeignKey; without
			// it, the naming convention would not pair this column with that navigation, because
			// the names differ.
			Property(x => x.PackageId)
				.HasColumnName(resolver.ResolveColumnName(@"PackageId", @"CIM_VendorProducts"))
				.IsRequired();
			// RecommendedAmount, ThresholdAmountPercent and Amount are all required, so none of
			// them can be null on save.
			Property(x => x.RecommendedAmount)
				.HasColumnName(resolver.ResolveColumnName(@"RecommendedAmount", @"CIM_VendorProducts"))
				.IsRequired();
			Property(x => x.ThresholdAmountPercent)
				.HasColumnName(resolver.ResolveColumnName(@"ThresholdAmountPercent", @"CIM_VendorProducts"))
				.IsRequired();
			Property(x => x.Amount)
				.HasColumnName(resolver.ResolveColumnName(@"Amount", @"CIM_VendorProducts"))
				.IsRequired();
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedOn", @"CIM_VendorProducts"))
				.IsRequired();
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedBy", @"CIM_VendorProducts"))
				.IsOptional();
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedOn", @"CIM_VendorProducts"))
				.IsOptional();
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedBy", @"CIM_VendorProducts"))
				.IsOptional();

			// Foreign Keys
			HasRequired(a => a.Packaging)
				.WithMany(b => b.VendorProducts)
				.HasForeignKey(c => c.PackageId)
				.WillCascadeOnDelete(false);
			// The Product relationship adds each row to that product's VendorProducts collection;
			// with cascade off, deleting the product is refused while rows remain.
			HasRequired(a => a.Product)
				.WithMany(b => b.VendorProducts)
				.HasForeignKey(c => c.ProductId)
				.WillCascadeOnDelete(false);
			HasRequired(a => a.Unit)
				.WithMany(b => b.VendorProducts)
				.HasForeignKey(c => c.UnitId)
				.WillCascadeOnDelete(false);
			// The Vendor relationship works the same way, so deleting a vendor needs its products
			// cleared first.
			HasRequired(a => a.Vendor)
				.WithMany(b => b.VendorProducts)
				.HasForeignKey(c => c.VendorId)
				.WillCascadeOnDelete(false);
		}
	}
}
