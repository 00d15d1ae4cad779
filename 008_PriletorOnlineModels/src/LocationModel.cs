/*
 * Describes a location with address fields, optional coordinates, images and storage rules. It is
 * linked into a hierarchy through ParentId, ParentLocation and ChildLocations.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class LocationModel : BaseModel
    {
        public int? ParentId { get; set; }

        public string Name { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Longitude and Latitude are nullable floats, so a location may have no coordinates.
        /// </summary>
        public float? Longitude { get; set; }

        public float? Latitude { get; set; }

        public string Description { get; set; }

        public LocationModel ParentLocation { get; set; }

        public IEnumerable<LocationUploadModel> LocationImages { get; set; }

        public string MainImageLink { get; set; }

        public IEnumerable<LocationModel> ChildLocations { get; set; }

        /// <summary>
        /// Each entry is a LocationStorageRuleModel joining this location to one StorageRuleModel.
        /// </summary>
        public IEnumerable<LocationStorageRuleModel> LocationStorageRules { get; set; }
        public InventoryStatisticModel InventoryStatistic { get; set; }
    }
}
