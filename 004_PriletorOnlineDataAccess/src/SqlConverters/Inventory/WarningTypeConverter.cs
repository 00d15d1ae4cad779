/*
 * Maps a warning type entity to a model by copying its name, description and audit fields. A null
 * entity gives null, so ProductWarningTypeConverter can pass a null relation through.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class WarningTypeConverter
    {
        public static WarningTypeModel ToModel(this Entities.WarningType entity)
        {
            if(entity == null){
                return null;
            }
            return new WarningTypeModel {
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
