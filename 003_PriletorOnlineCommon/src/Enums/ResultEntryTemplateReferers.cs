/*
 * Two referers. ResultEntry's title is ResultTemplate, not its own name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum ResultEntryTemplateReferers
    {
        [Title("ResultTemplate")]
        ResultEntry,
        [Title("ValidateInBulk")]
        ValidateInBulk
    }
}
