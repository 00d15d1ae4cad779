/*
 * Maps a vendor entity to a model with a flat field-by-field copy of its contact, address, logo
 * and audit fields. There are no nested conversions.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class VendorConverter
    {
        public static VendorModel ToModel(this Entities.Vendor entity)
        {
            if(entity == null){
                return null;
            }
            // Returns null for a null entity, which lets VendorProductConverter convert a null
            // Vendor relation without its own check.
            return new VendorModel {
                Id = entity.Id,
                Name = entity.Name,
                Country = entity.Country,
                City = entity.City,
                Address = entity.Address,
                Zip = entity.Zip,
                Email = entity.Email,
                Phone = entity.Phone,
                LogoLink = entity.LogoLink,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
