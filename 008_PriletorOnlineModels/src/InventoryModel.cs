/*
 * Describes an inventory item and an inventory statistic. An item refers to its vendor product,
 * supplier, storage and consumption units and location both by id and by nested model. It also
 * carries shelf life, price, item code, amounts, a mixture flag, an image link, a comment and
 * uploads.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Represents inventory
    /// </summary>
    public class InventoryModel : BaseModel
    {
        public string Name { get; set; }
        /// <summary>
        /// The vendor product and supplier ids are nullable, while the unit and location ids are
        /// required ints. Each id sits beside its nested model, and nothing in this class keeps the
        /// two in step.
        /// </summary>
        public int? VendorProductId { get; set; }
        public int? SupplierId { get; set; }
        public int StorageUnitId { get; set; }
        public int ConsumptionUnitId { get; set; }
        public int LocationId { get; set; }
        public VendorProductModel VendorProduct { get; set; }
        public SupplierModel Supplier { get; set; }
        public UnitModel StorageUnit { get; set; }
        public UnitModel ConsumptionUnit { get; set; }
        public LocationModel Location { get; set; }
        public DateTime? ShelfLife { get; set; }
        public double Price { get; set; }
        public string ItemCode { get; set; }
        public float AvailableAmount { get; set; }
        public float TotalAmount { get; set; }
        public float AmountPercent { get; set; }
        public bool IsMixture { get; set; }
        public string MainImageLink { get; set; }

        public string Comment { get; set; }
        public IEnumerable<InventoryUploadModel> Uploads { get; set; }
    }

    /// <summary>
    /// Represents an inventory statistic
    /// </summary>
    public class InventoryStatisticModel
    {
        /// <summary>
        /// Represents total of items
        /// </summary>
        public int TotalQuantity { get; set; }
        /// <summary>
        /// Represents a number of expired items
        /// </summary>
        public int Expired { get; set; }
    }
}
