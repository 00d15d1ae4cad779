/*
 * Two sort directions with Title strings; Asc is 0 and so is the default.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum SortOrder
    {
        [Title("ASC")]
        Asc,
        [Title("DESC")]
        Desc
    }
}
