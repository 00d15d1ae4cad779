/*
 * Describes a vendor's offer of a product: its name, unit and package, its recommended amount,
 * threshold amount percent and Amount as floats, a main image link and its uploads.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class VendorProductModel : BaseModel
    {
        public string Name { get; set; }
        public VendorModel Vendor { get; set; }
        public ProductModel Product { get; set; }
        public UnitModel Unit { get; set; }
        public PackageModel Package { get; set; }
        public float RecommendedAmount { get; set; }
        public float ThresholdAmountPercent { get; set; }

        public float Amount { get; set; }

        public string MainImageLink { get; set; }

        public IEnumerable<VendorProductUploadModel> Uploads { get; set; }
    }
}
