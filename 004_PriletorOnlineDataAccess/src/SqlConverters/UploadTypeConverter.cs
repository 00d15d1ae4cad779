/*
 * Maps an UploadType entity to UploadTypeModel and turns its comma-separated Extensions text into
 * an array.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class UploadTypeConverter
    {
        public static UploadTypeModel ToModel(this UploadType entity)
        {
            if (entity == null)
                return null;

            // Split does no trimming: "jpg,png" gives two entries, but "jpg, png" keeps the space
            // in " png"; a null Extensions gives an empty array.
            return new UploadTypeModel
            {
                Id = entity.Id,
                Name = entity.Name,
                Extensions = entity.Extensions?.Split(',') ?? new string[0],
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }
    }
}
