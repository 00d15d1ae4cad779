/*
 * Maps a DocumentType entity onto a new DocumentTypeModel, copying its id, name and audit fields
 * one for one; a null entity gives null rather than an exception.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class DocumentTypeConverter
    {
        public static DocumentTypeModel ToModel(this DocumentType entity)
        {
            if (entity == null)
                return null;

            return new DocumentTypeModel
            {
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
