/*
 * Treats an Inventory row as a mixture. ToMixtureModel builds a MixtureModel with its vendor
 * product, supplier, units, location, template, components and uploads. PopulateNewEntity is for
 * creation and fixes several fields to constants, while PopulateEntity is for edits and changes a
 * narrower set of fields plus the Updated audit pair. Both Populate methods return the entity they
 * were given, return null when it is null, and leave it unchanged when the model is null.
 */
using System.Linq;
using Priletor.Online.Models;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Location;
using Priletor.Online.DataAccess.SqlConverters.Upload;

namespace Priletor.Online.DataAccess.SqlConverters.Mixtures
{
    public static class MixtureConverter
    {
        /// <summary>
        /// Location comes from LocationConverter at depth 1, so it includes its parent and direct
        /// children. Components are read from the InventoryMixture collection, each converted by
        /// MixtureComponentConverter. Uploads are ordered highest OrderNumber first, then oldest
        /// CreatedOn.
        /// </summary>
        public static MixtureModel ToMixtureModel(this Entities.Inventory entity)
        {
            if (entity == null)
                return null;

            return new MixtureModel
            {
                Id = entity.Id,
                Name = entity.Name,
                VendorProduct = entity.VendorProduct.ToModel(),
                VendorProductId = entity.VendorProductId,
                Supplier = entity.Supplier.ToModel(),
                SupplierId = entity.SupplierId,
                StorageUnit = entity.StorageUnit.ToModel(1),
                StorageUnitId = entity.StorageUnitId,
                ConsumptionUnit = entity.ConsumptionUnit.ToModel(1),
                ConsumptionUnitId = entity.ConsumptionUnitId,
                Location = entity.Location.ToModel(1),
                LocationId = entity.LocationId,
                ShelfLife = entity.ShelfLife,
                ItemCode = entity.ItemCode,
                AvailableAmount = entity.AvailableAmount,
                TotalAmount = entity.TotalAmount,
                AmountPercent = entity.AmountPercent,
                Price = entity.Price,
                MixtureTemplateId = entity.MixtureTemplateId,
                MixtureTemplate = entity.MixtureTemplate.ToModel(),
                MixtureComponents = entity.InventoryMixture.Select(i => i.ToModel()).ToList(),
                Uploads = entity.InventoriesUploads?.Select(x => x.ToModel()).OrderByDescending(x => x.OrderNumber)
                    .ThenBy(x => x.CreatedOn).ToList(),
                IsMixture = entity.IsMixture,
                Comment = entity.Comment,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn,
            };
        }

        public static Entities.Inventory PopulateNewEntity(this MixtureModel model, Entities.Inventory entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.MixtureTemplateId = model.MixtureTemplateId;
                entity.Name = model.Name;
                entity.StorageUnitId = model.StorageUnitId;
                entity.ConsumptionUnitId = model.ConsumptionUnitId;
                entity.LocationId = model.LocationId;
                entity.ShelfLife = model.ShelfLife;
                // Price 0, an ItemCode of a single space, AmountPercent 100 and IsMixture true are
                // set whatever the model holds; the vendor product and supplier ids are not set at
                // all.
                entity.Price = 0;
                entity.ItemCode = " ";
                entity.AvailableAmount = model.AvailableAmount;
                entity.TotalAmount = model.TotalAmount;
                entity.AmountPercent = 100;
                entity.IsMixture = true;
                entity.Comment = model.Comment;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }

        public static Entities.Inventory PopulateEntity(this MixtureModel model, Entities.Inventory entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                // Storage unit, template, amounts, price and creation fields keep their stored
                // values; only these values change on an edit.
                entity.Name = model.Name;
                entity.ConsumptionUnitId = model.ConsumptionUnitId;
                entity.LocationId = model.LocationId;
                entity.ShelfLife = model.ShelfLife;
                entity.Comment = model.Comment;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }
    }
}
