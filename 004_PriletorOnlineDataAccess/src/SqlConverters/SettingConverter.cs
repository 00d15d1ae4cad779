/*
 * Converts between Setting entities, which hold a key and a value with audit fields, and
 * SettingModel. The populate methods write onto an entity the caller supplies and differ only in
 * whether they set the update or the creation fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class SettingConverter
    {
        public static SettingModel ToModel(this Setting entity)
        {
            if (entity == null)
                return null;

            return new SettingModel
            {
                Key = entity.Key,
                Value = entity.Value,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn= entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }

        /// <summary>
        /// Key is overwritten as well, so after this call the entity's key follows the model's.
        /// </summary>
        public static Setting PopulateEntity(this SettingModel model, Setting entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Key = model.Key;
                // The entity receives the model's Value as its ToString() text.
                entity.Value = model.Value.ToString();
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        public static Setting PopulateNewEntity(this SettingModel model, Setting entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Key = model.Key;
                entity.Value = model.Value.ToString();
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
