/*
 * Sortable analyst columns; the member Teamname carries the Title Team.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum AnalystSortFields
    {
        [Title("Name")]
        Name,

        [Title("Initials")]
        Initials,

        [Title("Team")]
        Teamname
    }
}
