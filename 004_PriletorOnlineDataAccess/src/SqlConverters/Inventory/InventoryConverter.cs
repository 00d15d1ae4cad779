/*
 * Converts inventory records between database entities and models in both directions.
 * ToInventoryModel builds a full model from a loaded entity and hands each related record to its
 * own converter. PopulateNewEntity and PopulateEntity copy a model's values onto an entity the
 * caller supplies, one for creating a record and one for updating it. Both populate methods return
 * the same entity instance they change, return null when no entity is given, and leave the entity
 * untouched when the model is null.
 */
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Location;
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class InventoryConverter
    {
        /// <summary>
        /// Returns null for a null entity. Storage and consumption units are converted with depth
        /// 1, so each unit carries its base unit, but that base unit's own base is left null.
        /// </summary>
        public static InventoryModel ToInventoryModel(this Entities.Inventory entity)
        {
            if(entity == null){
                return null;
            }

            // MainImageLink reads the raw link records and takes the one whose OrderNumber is 1.
            // It is null when there is no such link, when the collection is null, or when that
            // link has no upload.
            return new InventoryModel {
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
                IsMixture = entity.IsMixture,
                MainImageLink = entity.InventoriesUploads?.FirstOrDefault(x => x.OrderNumber == 1)?.Upload?.Path,
                Uploads = entity.InventoriesUploads?
                    .Select(x =>
                    {
                        // Each link is converted, then sorted by OrderNumber from highest to
                        // lowest, with ties ordered by CreatedOn from oldest to newest. For
                        // example, order numbers 1, 3 and 2 come out as 3, 2, 1. A null link
                        // collection gives a null Uploads list rather than an empty one.
                        return x.ToModel();
                    })
                    .OrderByDescending(x => x.OrderNumber)
                    .ThenBy(x => x.CreatedOn)
                    .ToList(),
                Comment = entity.Comment,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }
        /// <summary>
        /// Starts a new record at full stock. The storage unit and both amounts come from
        /// vendorProduct, not from the model. For example, Amount 500 sets AvailableAmount and
        /// TotalAmount to 500 and AmountPercent to 100. Only the Created fields are set; the
        /// Updated fields are not.
        /// </summary>
        public static Entities.Inventory PopulateNewEntity(this InventoryModel model, Entities.Inventory entity, Entities.VendorProduct vendorProduct)
        {
            if(entity == null){
                return null;
            }

            if(model != null){
                entity.Name = model.Name;
                entity.VendorProductId = model.VendorProductId;
                entity.SupplierId = model.SupplierId;
                entity.StorageUnitId = vendorProduct.UnitId;
                entity.ConsumptionUnitId = model.ConsumptionUnitId;
                entity.LocationId = model.LocationId;
                entity.ShelfLife = model.ShelfLife;
                entity.Price = model.Price;
                entity.ItemCode = model.ItemCode;
                entity.AvailableAmount = vendorProduct.Amount;
                entity.TotalAmount = vendorProduct.Amount;
                entity.AmountPercent = 100;
                entity.Comment = model.Comment;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
        /// <summary>
        /// Copies only the editable fields and the Updated audit fields. StorageUnitId, the three
        /// stock amount fields and the Created fields are left as they are, so the stock level and
        /// creation data set by PopulateNewEntity carry over through edits.
        /// </summary>
        public static Entities.Inventory PopulateEntity(this InventoryModel model, Entities.Inventory entity)
        {
            if(entity == null){
                return null;
            }

            if(model != null){
                entity.Name = model.Name;
                entity.VendorProductId = model.VendorProductId;
                entity.SupplierId = model.SupplierId;
                entity.ConsumptionUnitId = model.ConsumptionUnitId;
                entity.LocationId = model.LocationId;
                entity.ShelfLife = model.ShelfLife;
                entity.Price = model.Price;
                entity.ItemCode = model.ItemCode;
                entity.Comment = model.Comment;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

    }
}
