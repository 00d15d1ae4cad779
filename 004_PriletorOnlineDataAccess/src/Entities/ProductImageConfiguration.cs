/*
 * Maps ProductImage onto CIM_ProductImages, one row per image of a product, holding the image
 * link, an order number and a main-image flag. Names pass through the injected resolver as in the
 * other entity configurations, and the only relationship is the required link back to Product.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ProductImageConfiguration : EntityTypeConfiguration<ProductImage>
    {
        public ProductImageConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_ProductImages"), resolver.ResolveSchema("dbo", "CIM_ProductImages"));
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_ProductImages")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.ProductId).HasColumnName(resolver.ResolveColumnName("ProductId", "CIM_ProductImages")).IsRequired();
            // ImageLink cannot be null and is stored in at most 255 characters.
            Property(x => x.ImageLink).HasColumnName(resolver.ResolveColumnName("ImageLink", "CIM_ProductImages")).IsRequired().HasMaxLength(255);
            Property(x => x.OrderNumber).HasColumnName(resolver.ResolveColumnName("OrderNumber", "CIM_ProductImages")).IsRequired();
            // IsMain is only a required column; nothing in this mapping limits how many images of
            // one product can have it set.
            Property(x => x.IsMain).HasColumnName(resolver.ResolveColumnName("IsMain", "CIM_ProductImages")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_ProductImages")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_ProductImages")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_ProductImages")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_ProductImages")).IsOptional();

            // Cascade is off, so a product's images must be deleted before the product itself.
            this.HasRequired(a => a.Product)
                .WithMany(b => b.ProductImages)
                .HasForeignKey(c => c.ProductId).WillCascadeOnDelete(false);
        }
    }
}
