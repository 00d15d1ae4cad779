/*
 * Due statuses numbered 0 to 4; the Title for DueHours is spelled DueOurs, so a lookup by title
 * must use that text.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum DueStatusEnum
    {
        [Title("Overdue")]Overdue = 0,
        [Title("DueOurs")]DueHours = 1,
        [Title("DueWarnHours")]DueWarnHours = 2,
        [Title("MoreDueWarnHours")]MoreDueWarnHours = 3,
        [Title("NoValue")]NoValue = 4
    }
}
