/*
 * Single sortable field, Name, tagged with a Title of the same text.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum LocListSortFields
    {
        [Title("Name")]
        Name
    }
}
