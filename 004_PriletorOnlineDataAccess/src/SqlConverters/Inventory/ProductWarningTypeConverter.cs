/*
 * Maps a product–warning type link to a model. It keeps the raw WarningTypeId and also the warning
 * type converted by WarningTypeConverter.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class ProductWarningTypeConverter
    {
        public static ProductWarningTypeModel ToModel(this Entities.ProductWarningType entity)
        {
            if(entity == null){
                return null;
            }
            // WarningType is null whenever the entity's WarningType relation is null, while
            // WarningTypeId is still copied.
            return new ProductWarningTypeModel {
                Id = entity.Id,
                ProductId = entity.ProductId,
                WarningTypeId = entity.WarningTypeId,
                WarningType = entity.WarningType.ToModel(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
