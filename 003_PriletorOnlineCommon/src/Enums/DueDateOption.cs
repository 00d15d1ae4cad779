/*
 * Due date bases stored as the characters S and C, so their numeric values are those characters'
 * codes, 83 and 67.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum DueDateOption
    {
        [Title("S")]
        Submitted = 'S',
        [Title("C")]
        Collected = 'C'
    }
}
