/*
 * Sortable pick list columns, each tagged with a Title equal to its name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum PickListFields
    {
        [Title("Title")]
        Title,

        [Title("PlName")]
        PlName,

        [Title("ItemsNumber")]
        ItemsNumber
    }
}
