/*
 * Converts between UserExtension entities and UserExtensionModel, nesting the linked Upload
 * through UploadConverter without a document type. The populate methods copy DefaultPhoto and
 * UploadId onto an entity the caller owns, along with either the update or the creation audit
 * fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class UserExtensionConverter
    {
        public static UserExtensionModel ToModel(this UserExtension entity)
        {
            if (entity == null)
                return null;

            // A missing Upload gives a null nested model, because UploadConverter.ToModel returns
            // null for a null entity.
            return new UserExtensionModel
            {
                Id = entity.Id,
                DefaultPhoto = entity.DefaultPhoto,
                UploadId = entity.UploadId,
                Upload = entity.Upload.ToModel(),
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }

        /// <summary>
        /// Id and the Created fields are kept, and a null model leaves the entity untouched.
        /// </summary>
        public static UserExtension PopulateEntity(this UserExtensionModel model, UserExtension entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.DefaultPhoto = model.DefaultPhoto;
                entity.UploadId = model.UploadId;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        public static UserExtension PopulateNewEntity(this UserExtensionModel model, UserExtension entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                // Unlike the update path, creation copies Id from the model, so the key comes from
                // the caller rather than staying unset.
                entity.Id = model.Id;
                entity.DefaultPhoto = model.DefaultPhoto;
                entity.UploadId = model.UploadId;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
