/*
 * Maps a product–safety type link to a model. It keeps the raw SafetyTypeId and also the safety
 * type converted by SafetyTypeConverter.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class ProductSafetyTypeConverter
    {
        public static ProductSafetyTypeModel ToModel(this Entities.ProductSafetyType entity)
        {
            if(entity == null){
                return null;
            }
            // SafetyType is null whenever the entity's SafetyType relation is null, while
            // SafetyTypeId is still copied.
            return new ProductSafetyTypeModel {
                Id = entity.Id,
                ProductId = entity.ProductId,
                SafetyTypeId = entity.SafetyTypeId,
                SafetyType = entity.SafetyType.ToModel(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn

            };
        }
    }
}
