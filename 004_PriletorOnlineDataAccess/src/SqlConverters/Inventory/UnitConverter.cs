/*
 * Maps a unit entity to a model. The depth argument limits how many levels of base units are
 * followed, which keeps the conversion finite when units point to other units.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class UnitConverter
    {
        public static UnitModel ToModel(this Entities.Unit entity, int depth = 1)
        {
            if(entity == null){
                return null;
            }
            // Each level lowers depth by one, and depth 0 stops the recursion. With depth 1, unit
            // A with base B with base C gives A → B, and B's BaseUnit is null. With depth 0,
            // BaseUnit is null, but BaseUnitId is still copied.
            return new UnitModel {
                Id = entity.Id,
                Name = entity.Name,
                BaseUnitId = entity.BaseUnitId,
                BaseUnit = depth > 0 ? entity.BaseUnit.ToModel(depth - 1) : null,
                ConversionFactor = entity.ConversionFactor,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
