/*
 * Enumerates group sort choices, each tagged with a Title attribute string.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum GroupSortFields
    {
        [Title("Name")]
        Name = 0,
    }
}
