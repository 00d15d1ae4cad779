/*
 * Maps mixture components between entity and model; each component is an amount of one component
 * inventory used in a mixture inventory. ToModel converts both inventories and the unit alongside
 * the raw ids, and PopulateNewEntity fills a fresh entity for saving.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Mixtures
{
    public static class MixtureComponentConverter
    {
        public static MixtureComponentModel ToModel(this MixtureComponent entity)
        {
            if (entity == null)
                return null;

            return new MixtureComponentModel
            {
                Id = entity.Id,
                Amount = entity.Amount,
                InventoryComponentId = entity.InventoryComponentId,
                InventoryMixtureId = entity.InventoryMixtureId,
                UnitId = entity.UnitId,
                InventoryComponent = entity.InventoryComponent.ToInventoryModel(),
                InventoryMixture = entity.InventoryMixture.ToInventoryModel(),
                Unit = entity.Unit.ToModel(1),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }

        /// <summary>
        /// A null entity returns null and a null model returns the entity unchanged.
        /// InventoryMixtureId is not assigned here, so the link to the owning mixture has to be set
        /// by whoever creates the entity.
        /// </summary>
        public static MixtureComponent PopulateNewEntity(this MixtureComponentModel model, MixtureComponent entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.InventoryComponentId = model.InventoryComponentId;
                entity.UnitId = model.UnitId;
                entity.Amount = model.Amount;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
