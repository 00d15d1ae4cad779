/*
 * Three user-profile sort choices, values 0 to 2, each with a Title matching its member name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum UserProfileSortFields
    {
        [Title("UserName")]
        UserName = 0,
        [Title("Initials")]
        Initials = 1,
        [Title("FullName")]
        FullName = 2,
    }
}
