/*
 * Three pick list item fields, each tagged with a Title that repeats its member name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum PickListItemField
    {
        [Title("PickListType")]
        PickListType,

        [Title("PickListItem")]
        PickListItem,

        [Title("PickListValue")]
        PickListValue
    }
}
