/*
 * Turns Location entities into LocationModel trees and writes edited model values back into
 * entities. ToModel follows parent and child links only as far as its depth argument allows. It
 * also folds the location's uploads, storage rules and inventories into an image list, a main
 * image link and an inventory statistic built by ToInventoryStatistic. PopulateEntity is the
 * reverse path.
 */
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Location
{
    public static class LocationConverter
    {
        /// <summary>
        /// Depth bounds the recursion: with the default 1, the parent and each child are built at
        /// depth 0, so they carry no ParentLocation or ChildLocations of their own. A null Parent
        /// gives a null ParentLocation through the null check below.
        /// </summary>
        public static LocationModel ToModel(this Entities.Location entity, int depth = 1)
        {
            if (entity != null)
            {
                // Images are sorted by OrderNumber from highest down, ties by oldest CreatedOn
                // first; the main image is the upload whose OrderNumber is exactly 1, so with none
                // such MainImageLink stays null.
                return new LocationModel
                {
                    Id = entity.Id,
                    ParentId = entity.ParentId,
                    Name = entity.Name,
                    Country = entity.Country,
                    City = entity.City,
                    Address = entity.Address,
                    Zip = entity.Zip,
                    State = entity.State,
                    Description = entity.Description,
                    Longitude = entity.Longitude,
                    Latitude = entity.Latitude,
                    ParentLocation = depth > 0 ? entity.Parent.ToModel(depth - 1) : null,
                    LocationImages = entity.LocationUploads?.Select(li => li.ToModel()).OrderByDescending(x => x.OrderNumber)
                        .ThenBy(x => x.CreatedOn).ToList(),
                    MainImageLink = entity.LocationUploads?.FirstOrDefault(x => x.OrderNumber == 1)?.Upload?.Path,
                    ChildLocations = depth > 0 ? entity.Locations.Select(l => l.ToModel(depth - 1)).ToList() : null,
                    LocationStorageRules = entity.LocationStorageRules?.Select(ls => ls.ToModel()).ToList(),
                    InventoryStatistic = entity.Inventories.ToInventoryStatistic(),
                    CreatedBy = entity.CreatedBy,
                    CreatedOn = entity.CreatedOn,
                    UpdatedBy = entity.UpdatedBy,
                    UpdatedOn = entity.UpdatedOn
                };
            }

            return null;
        }

        /// <summary>
        /// TotalQuantity counts every inventory row and Expired counts those whose ShelfLife is
        /// before the current UTC time; three rows, one expired yesterday, give 3 and 1. A null
        /// collection gives a null statistic.
        /// </summary>
        public static Models.InventoryStatisticModel ToInventoryStatistic(this System.Collections.Generic.ICollection<Entities.Inventory> inventories)
        {
            if (inventories == null)
                return null;

            return new Models.InventoryStatisticModel
            {
                TotalQuantity = inventories.Count,
                Expired = inventories.Count(i => i.ShelfLife < System.DateTime.UtcNow)
            };
        }

        public static void PopulateEntity(this LocationModel model, Entities.Location entity)
        {
            if (model != null)
            {
                entity.ParentId = model.ParentId;
                entity.Name = model.Name;
                entity.Country = model.Country;
                entity.City = model.City;
                entity.Address = model.Address;
                entity.Zip = model.Zip;
                entity.State = model.State;
                entity.Description = model.Description;
                entity.Longitude = model.Longitude;
                entity.Latitude = model.Latitude;
                // An Id of 0 is treated as a new entity, so only the Created fields are set; an
                // existing one gets only the Updated fields. The id itself is never copied from
                // the model.
                if (entity.Id == 0)
                {
                    entity.CreatedBy = model.CreatedBy;
                    entity.CreatedOn = model.CreatedOn;
                }
                else
                {
                    entity.UpdatedBy = model.UpdatedBy;
                    entity.UpdatedOn = model.UpdatedOn;
                }
            }
        }
    }
}
