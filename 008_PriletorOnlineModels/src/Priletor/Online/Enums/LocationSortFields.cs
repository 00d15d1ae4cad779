/*
 * Sortable location columns Id, Name, Address and CreatedOn, each with a Title matching its member
 * name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum LocationSortFields
    {
        [Title("Id")]
        Id,

        [Title("Name")]
        Name,

        [Title("Address")]
        Address,

        [Title("CreatedOn")]
        CreatedOn
    }
}
