/*
 * Four location sort choices, values 0 to 3, each with a Title equal to its name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum LocationSortFields
    {
        [Title("Id")]
        Id = 0,
        [Title("Name")]
        Name = 1,
        [Title("Address")]
        Address = 2,
        [Title("CreatedOn")]
        CreatedOn = 3,
    }
}
