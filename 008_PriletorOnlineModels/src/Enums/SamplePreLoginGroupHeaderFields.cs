/*
 * Lists five header fields of a sample pre-login group, each tagged with a Title equal to its
 * name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Enums
{
    public enum SamplePreLoginGroupHeaderFields
    {
        [Title("Name")]
        Name,

        [Title("Description")]
        Description,

        [Title("Category")]
        Category,

        [Title("ModDate")]
        ModDate,

        [Title("ModUser")]
        ModUser
    }
}
