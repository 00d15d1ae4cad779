/*
 * Enumerates six inventory sort choices, values 0 through 5, each tagged with a Title attribute
 * holding the same text as its member name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum InventorySortFields
    {
        [Title("Name")]
        Name = 0,
        [Title("ItemCode")]
        ItemCode = 1,
        [Title("AmountPercent")]
        AmountPercent = 2,
        [Title("TotalAmount")]
        TotalAmount = 3,
        [Title("ShelfLife")]
        ShelfLife = 4,
        [Title("Location")]
        Location = 5,
    }
}
