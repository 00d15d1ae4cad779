/*
 * Maps an InventoriesUpload link, which ties an Upload to an InventoryId with an OrderNumber, to
 * InventoryUploadModel; a null entity gives null.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Upload
{
    public static class InventoryUploadConverter
    {
        public static InventoryUploadModel ToModel(this InventoriesUpload entity)
        {
            if (entity == null) return null;

            // The link's DocumentType is passed into UploadConverter.ToModel too, so the nested
            // UploadModel carries the same document type as the link, and a missing Upload gives
            // null.
            return new InventoryUploadModel
            {
                Id = entity.Id,
                DocumentTypeId = entity.DocumentTypeId,
                DocumentType = entity.DocumentType.ToModel(),
                UploadId = entity.UploadId,
                Upload = entity.Upload.ToModel(entity.DocumentType),
                InventoryId = entity.InventoryId,
                OrderNumber = entity.OrderNumber,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }
    }
}
