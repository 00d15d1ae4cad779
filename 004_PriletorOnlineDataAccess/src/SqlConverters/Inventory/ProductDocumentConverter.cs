/*
 * Maps a product document entity to a model. It keeps both the foreign keys and the converted
 * related records, the document type and the upload.
 */
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class ProductDocumentConverter
    {
        public static ProductDocumentModel ToModel(this Entities.ProductDocument entity)
        {
            if(entity == null){
                return null;
            }
            // The upload converter is also given the raw DocumentType entity, alongside the
            // separately converted DocumentType. A null DocumentType still yields a null
            // DocumentType model.
            return new ProductDocumentModel {
                Id = entity.Id,
                ProductId = entity.ProductId,
                DocumentTypeId = entity.DocumentTypeId,
                DocumentType = entity.DocumentType.ToModel(),
                UploadId = entity.UploadId,
                Upload = entity.Upload.ToModel(entity.DocumentType),
                OrderNumber = entity.OrderNumber,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
