/*
 * Maps SaRecord entities to SARecordModel by Id and Value, and writes a model's Value back onto an
 * existing entity.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class SARecordConverter
    {
        public static SARecordModel ToModel(this SaRecord entity)
        {
            if (entity == null)
                return null;

            return new SARecordModel
            {
                Id = entity.Id,
                Value = entity.Value
            };
        }

        /// <summary>
        /// Only Value is copied, so Id stays as loaded; a null model leaves the entity as it is and
        /// a null entity returns null.
        /// </summary>
        public static SaRecord PopulateEntity(this SARecordModel model, SaRecord entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Value = model.Value;
            }

            return entity;
        }
    }
}
