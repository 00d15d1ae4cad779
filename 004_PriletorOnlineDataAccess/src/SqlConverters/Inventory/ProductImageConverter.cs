/*
 * Maps a product image entity to a model by copying its link, main flag, ordering and audit
 * fields.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class ProductImageConverter
    {
        public static ProductImageModel ToModel(this Entities.ProductImage entity)
        {
            if(entity == null){
                return null;
            }
            // The entity's OrderNumber is stored in the model's Order property, which has a
            // different name from the ordering property on the other models.
            return new ProductImageModel {
                Id = entity.Id,
                ProductId = entity.ProductId,
                ImageLink = entity.ImageLink,
                IsMain = entity.IsMain,
                Order = entity.OrderNumber,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
