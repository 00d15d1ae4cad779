/*
 * Maps a packaging entity to a package model by copying its id, name and audit fields. A null
 * entity gives null, so VendorProductConverter can pass a null Packaging relation straight
 * through.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class PackageConverter
    {
        public static PackageModel ToModel(this Entities.Packaging entity)
        {
            if(entity == null){
                return null;
            }

            return new PackageModel {
                Id = entity.Id,
                Name = entity.Name,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
