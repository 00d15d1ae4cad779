/*
 * Five value types, each tagged with a short lower-case Title; Boolean is tagged bool.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum JointType
    {
        [Title("text")]
        Text,

        [Title("int")]
        Int,

        [Title("real")]
        Real,

        [Title("date")]
        Date,
        [Title("bool")]
        Boolean
    }
}
