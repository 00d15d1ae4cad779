/*
 * Maps a LocationUpload link, which ties an Upload to a LocationId with an OrderNumber, to
 * LocationUploadModel; a null entity gives null.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Upload
{
    public static class LocationUploadConverter
    {
        public static LocationUploadModel ToModel(this LocationUpload entity)
        {
            if (entity == null) return null;

            // The DocumentType is handed to UploadConverter.ToModel as well, so the nested upload
            // reports the link's document type, and a missing Upload yields null.
            return new LocationUploadModel
            {
                Id = entity.Id,
                DocumentTypeId = entity.DocumentTypeId,
                DocumentType = entity.DocumentType.ToModel(),
                UploadId = entity.UploadId,
                Upload = entity.Upload.ToModel(entity.DocumentType),
                LocationId = entity.LocationId,
                OrderNumber = entity.OrderNumber,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }
    }
}
