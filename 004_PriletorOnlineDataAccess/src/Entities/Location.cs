/*
 * Holds a location with its address, optional coordinates and audit fields, placed in a tree by a
 * nullable parent key. The constructor starts all four collections as empty lists, so children,
 * inventories, storage rules and uploads can be added to a new instance without null checks.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A storage location; locations form a tree through ParentId. Mapped to CIM_Locations by
    /// LocationConfiguration.
    /// </summary>
    public class Location
    {
        public Location()
        {
            Locations = new List<Location>();
            Inventories = new List<Inventory>();
            LocationStorageRules = new List<LocationStorageRule>();
            LocationUploads = new List<LocationUpload>();
        }

        public int Id { get; set; }
        /// <summary>
        /// Null means the location has no parent and is a root. Otherwise it names another
        /// location, reached through Parent, and this row then appears in that parent's Locations.
        /// </summary>
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Address { get; set; }
        public float? Longitude { get; set; }
        public float? Latitude { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Location Parent { get; set; }

        // Reverse navigation
        public virtual ICollection<Location> Locations { get; set; }
        public virtual ICollection<Inventory> Inventories { get; set; }
        public virtual ICollection<LocationStorageRule> LocationStorageRules { get; set; }
        public virtual ICollection<LocationUpload> LocationUploads { get; set; }
    }
}
