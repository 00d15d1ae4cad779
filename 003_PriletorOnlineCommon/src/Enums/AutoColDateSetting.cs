/*
 * Options for the auto col date setting, numbered 1 to 3 with a readable Title each. Because no
 * member is 0, default(AutoColDateSetting) is not a defined member.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum AutoColDateSetting
    {
        [Title("Earliest result entry date")]
        EarliestResultEntryDate = 1,
        [Title("System date")]
        SystemDate = 2,
        [Title("Do not set automatically")]
        DoNotSetAuto = 3,
    }
}
