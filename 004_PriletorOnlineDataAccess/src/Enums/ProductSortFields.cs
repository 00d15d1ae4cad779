/*
 * Two product sort choices; the Title text for CasNumber is spelled CASNumber.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum ProductSortFields
    {
        [Title("Name")]
        Name = 0,
        [Title("CASNumber")]
        CasNumber = 1,
    }
}
