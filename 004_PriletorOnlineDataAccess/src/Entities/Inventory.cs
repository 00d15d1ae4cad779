/*
 * Holds a stock item or mixture with its amounts, price, units, location and audit fields;
 * required links are plain int keys and optional ones are nullable. Each key has a matching
 * navigation property. The constructor gives every collection an empty list, so a new instance can
 * be filled before saving. Two of the collections hold the same MixtureComponent type, seen from
 * opposite sides of the mixture link.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A stock item, or a mixture when IsMixture is set. Mapped to CIM_Inventories by
    /// InventoryConfiguration.
    /// </summary>
    public class Inventory
    {
        public Inventory()
        {
            InventoriesUploads = new List<InventoriesUpload>();
            InventoryComponent = new List<MixtureComponent>();
            // Both lists hold MixtureComponent rows; which list a row belongs to depends on
            // whether its InventoryComponentId or its InventoryMixtureId is this inventory's Id.
            InventoryMixture = new List<MixtureComponent>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int? VendorProductId { get; set; }
        public int? SupplierId { get; set; }
        public int StorageUnitId { get; set; }
        public int ConsumptionUnitId { get; set; }
        public int LocationId { get; set; }
        public DateTime? ShelfLife { get; set; }
        public float AvailableAmount { get; set; }
        public float AmountPercent { get; set; }
        public float TotalAmount { get; set; }
        public string ItemCode { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Nullable like VendorProductId and SupplierId, so null leaves the MixtureTemplate
        /// navigation empty; IsMixture is a separate flag set on its own.
        /// </summary>
        public int? MixtureTemplateId { get; set; }
        public bool IsMixture { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual MixtureTemplate MixtureTemplate { get; set; }
        public virtual Supplier Supplier { get; set; }
        public virtual VendorProduct VendorProduct { get; set; }
        /// <summary>
        /// ConsumptionUnit and StorageUnit both point to Unit; ConsumptionUnitId and StorageUnitId
        /// keep the two links apart.
        /// </summary>
        public virtual Unit ConsumptionUnit { get; set; }
        public virtual Location Location { get; set; }
        public virtual Unit StorageUnit { get; set; }

        // Reverse navigation
        public virtual ICollection<InventoriesUpload> InventoriesUploads { get; set; }
        /// <summary>Components in which this inventory is used.</summary>
        public virtual ICollection<MixtureComponent> InventoryComponent { get; set; }
        /// <summary>Components of this inventory when it is a mixture.</summary>
        public virtual ICollection<MixtureComponent> InventoryMixture { get; set; }
    }
}
