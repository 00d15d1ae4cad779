/*
 * Copies upload-link fields from a source IEntityUpload into a target entity. One method fills a
 * new entity, copying document type, upload, parent, order and creation stamps. The other updates
 * an existing entity, copying those fields and the update stamps only when one of them differs.
 */
namespace Priletor.Online.DataAccess.Entities.Helpers
{
    public static class IEntityUploadExtensions
    {
        /// <summary>
        /// Returns default(T) when entity is null; a null model returns the entity unchanged. It
        /// copies CreatedOn and CreatedBy but not UpdatedOn or UpdatedBy.
        /// </summary>
        public static T PopulateNewEntity<T>(this IEntityUpload model, T entity) where T : IEntityUpload
        {
            if (entity == null)
                return default(T);

            if (model != null)
            {
                entity.DocumentTypeId = model.DocumentTypeId;
                entity.UploadId = model.UploadId;
                entity.ParentId = model.ParentId;
                entity.OrderNumber = model.OrderNumber;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }

        public static T PopulateEntity<T>(this IEntityUpload model, T entity) where T : IEntityUpload
        {
            if (entity == null)
                return default(T);

            if (model != null)
            {
                // Just checks the model doesn't change anything. If it does, everything else switches too.
                if (entity.DocumentTypeId != model.DocumentTypeId || entity.UploadId != model.UploadId ||
                entity.ParentId != model.ParentId || entity.OrderNumber != model.OrderNumber)
                {
                    // A model that differs only in its update stamps changes nothing; for example,
                    // the same ids and order with a newer UpdatedOn keep the entity's old
                    // UpdatedOn.
                    entity.DocumentTypeId = model.DocumentTypeId;
                    entity.UploadId = model.UploadId;
                    entity.ParentId = model.ParentId;
                    entity.OrderNumber = model.OrderNumber;
                    entity.UpdatedOn = model.UpdatedOn;
                    entity.UpdatedBy = model.UpdatedBy;
                }
            }

            return entity;
        }
    }
}
