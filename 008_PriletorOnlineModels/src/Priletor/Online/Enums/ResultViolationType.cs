/*
 * Result violation kinds, each tagged with a spaced Title; NoViolation is 0, followed by lower
 * spec, lower warn, target, upper warn and upper spec.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum ResultViolationType
    {
        [Title("No Violation")]
        NoViolation,

        [Title("Lower Spec Violation")]
        LowerSpecViolation,

        [Title("Lower Warn Violation")]
        LowerWarnViolation,

        [Title("Target Violation")]
        TargetViolation,

        [Title("Upper Warn Violation")]
        UpperWarnViolation,

        [Title("Upper Spec Violation")]
        UpperSpecViolation
    }
}
