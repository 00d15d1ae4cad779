/*
 * Maps a storage rule entity to a model by copying its name, description and audit fields. A null
 * entity gives null, so ProductStorageRuleConverter can pass a null relation through.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class StorageRuleConverter
    {
        public static StorageRuleModel ToModel(this Entities.StorageRule entity)
        {
            if(entity == null){
                return null;
            }
            return new StorageRuleModel {
                Id = entity.Id,
                Name = entity.Name,
                Description = entity.Description,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
