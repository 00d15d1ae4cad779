/*
 * Carries inventory search criteria: text fields, optional ids and flags, Range bounds for dates
 * and numbers, and string lists for safety, warning and storage values.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Filters
{
    public class InventoryFilter
    {
        public string Name { get; set; }

        public string ItemCode { get; set; }

        public string VendorName { get; set; }

        public string SupplierName { get; set; }

        public int? ProductId { get; set; }

        public int? UnitId { get; set; }

        public int? LocationId { get; set; }

        public bool? IsMixture { get; set; }

        public int? MixtureTemplateId { get; set; }

        /// <summary>
        /// These Range values use nullable element types, unlike the non-nullable ranges in
        /// MixtureTemplateFilter and VendorProductFilter.
        /// </summary>
        public Common.Utils.Range<DateTime?> Created { get; set; }

        public Common.Utils.Range<double?> Price { get; set; }

        public Common.Utils.Range<float?> AmountPercent { get; set; }

        public Common.Utils.Range<float?> TotalAmount { get; set; }

        public Common.Utils.Range<DateTime?> ShelfLife { get; set; }

        public bool? ShelfLifeHasValue { get; set; }

        public IEnumerable<string> SafetyTypes { get; set; }

        public IEnumerable<string> WarningTypes { get; set; }

        public IEnumerable<string> StorageRules { get; set; }

        /// <summary>
        /// The last-viewed and top-viewed switches are plain bools, so they default to false.
        /// </summary>
        public bool ShowLastViewed { get; set; }

        public bool ShowTopViewed { get; set; }
    }
}
