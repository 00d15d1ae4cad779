/*
 * Two character sets: ASCII as 0 and Latin1 as 1.
 */
namespace Priletor.Online.Common.Enums
{
    public enum CharSetType
    {
        ASCII = 0,

        Latin1 = 1,
    }
}
