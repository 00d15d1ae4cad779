/*
 * Converts between Upload entities, which describe a stored file by name, path, extension and
 * length, and UploadModel. ToModel nests the upload type through UploadTypeConverter and takes the
 * document type from an optional argument. The two populate methods copy the file fields onto an
 * entity the caller owns and set either the update or the creation audit fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Upload
{
    public static class UploadConverter
    {
        /// <summary>
        /// InventoryUploadConverter and LocationUploadConverter pass their link's document type in;
        /// UserExtensionConverter calls without it, which leaves docType null.
        /// </summary>
        public static UploadModel ToModel(this Entities.Upload entity, DocumentType docType = null)
        {
            if (entity == null)
                return null;

            return new UploadModel
            {
                Id = entity.Id,
                Name = entity.Name,
                Path = entity.Path,
                Extension = entity.Extension,
                Length = entity.Length,
                UploadTypeId = entity.UploadTypeId,
                UploadType = entity.UploadType.ToModel(),
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy,
                DocumentType = docType.ToModel()
            };
        }


        /// <summary>
        /// Id is left unchanged, a null model returns the entity as given, and a null entity
        /// returns null.
        /// </summary>
        public static Entities.Upload PopulateEntity(this UploadModel model, Entities.Upload entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Name = model.Name;
                entity.Path = model.Path;
                entity.Extension = model.Extension;
                entity.Length = model.Length;
                entity.UploadTypeId = model.UploadTypeId;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        /// <summary>
        /// Writes the same file fields as PopulateEntity but sets CreatedOn and CreatedBy.
        /// </summary>
        public static Entities.Upload PopulateNewEntity(this UploadModel model, Entities.Upload entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Name = model.Name;
                entity.Path = model.Path;
                entity.Extension = model.Extension;
                entity.Length = model.Length;
                entity.UploadTypeId = model.UploadTypeId;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
