/*
 * Has one member, Name, whose Title matches the member name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Enums
{
    public enum GroupFields
    {
        [Title("Name")]
        Name
    }
}
