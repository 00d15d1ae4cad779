/*
 * Maps the link between a vendor product and an uploaded file, tagged with a document type and an
 * order number, between entity and model. ToModel converts the document type itself and also
 * passes the entity's DocumentType into the upload conversion. PopulateNewEntity fills a new link
 * from the model.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Upload
{
    public static class VendorProductUploadConverter
    {
        public static VendorProductUploadModel ToModel(this VendorProductsUpload entity)
        {
            if (entity == null)
                return null;

            return new VendorProductUploadModel
            {
                Id = entity.Id,
                DocumentTypeId = entity.DocumentTypeId,
                DocumentType = entity.DocumentType.ToModel(),
                UploadId = entity.UploadId,
                Upload = entity.Upload.ToModel(entity.DocumentType),
                VendorProductId = entity.VendorProductId,
                OrderNumber = entity.OrderNumber,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }

        /// <summary>
        /// Copies the three foreign keys, the order number and the Created fields; Id and the
        /// Updated fields are not set. A null entity gives null, and a null model leaves the entity
        /// as it was.
        /// </summary>
        public static VendorProductsUpload PopulateNewEntity(this VendorProductUploadModel model, VendorProductsUpload entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.DocumentTypeId = model.DocumentTypeId;
                entity.UploadId = model.UploadId;
                entity.VendorProductId = model.VendorProductId;
                entity.OrderNumber = model.OrderNumber;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
