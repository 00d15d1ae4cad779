/*
 * Unknown comes first, so the default value 0 of this enum is Unknown.
 */
namespace Priletor.Online.Common.Enums
{
    public enum PickListType
    {
        Unknown,
        Standard,
        Specified,
        Locations
    }
}
