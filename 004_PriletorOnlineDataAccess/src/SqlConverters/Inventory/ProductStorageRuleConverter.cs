/*
 * Maps a product–storage rule link to a model. It keeps the raw StorageRuleId and also the rule
 * converted by StorageRuleConverter.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class ProductStorageRuleConverter
    {
        public static ProductStorageRuleModel ToModel(this Entities.ProductStorageRule entity)
        {
            if(entity == null){
                return null;
            }
            // StorageRule is null whenever the entity's StorageRule relation is null, while
            // StorageRuleId is still copied.
            return new ProductStorageRuleModel {
                Id = entity.Id,
                ProductId = entity.ProductId,
                StorageRuleId = entity.StorageRuleId,
                StorageRule = entity.StorageRule.ToModel(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
