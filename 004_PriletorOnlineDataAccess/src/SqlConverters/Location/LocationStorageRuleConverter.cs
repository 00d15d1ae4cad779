/*
 * Converts location storage rule links between entity and model. ToModel copies the ids and audit
 * fields and converts the attached StorageRule, while PopulateNewEntity fills a new entity's
 * location id, rule id and Created fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Location
{
    public static class LocationStorageRuleConverter
    {
        public static LocationStorageRuleModel ToModel(this LocationStorageRule entity)
        {
            if (entity == null)
                return null;

            return new LocationStorageRuleModel
            {
                Id = entity.Id,
                LocationId = entity.LocationId,
                StorageRuleId = entity.StorageRuleId,
                StorageRule = entity.StorageRule.ToModel(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }

        /// <summary>
        /// Returns the same entity it was given, so calls can be chained; a null model leaves it
        /// unchanged, and Id and the Updated fields are never touched here.
        /// </summary>
        public static LocationStorageRule PopulateNewEntity(this LocationStorageRuleModel model, LocationStorageRule entity)
        {
            if (model != null)
            {
                entity.LocationId = model.LocationId;
                entity.StorageRuleId = model.StorageRuleId;

                entity.CreatedBy = model.CreatedBy;
                entity.CreatedOn = model.CreatedOn;
            }

            return entity;
        }
    }
}
