/*
 * Two vendor-product sort choices, Name and VendorName, each with a matching Title.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum VendorProductSortFields
    {
        [Title("Name")]
        Name = 0,
        [Title("VendorName")]
        VendorName = 1,
    }
}
