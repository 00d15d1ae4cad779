/*
 * Keys for four stored settings, numbered 0 to 3, with no Title attributes.
 */
namespace Priletor.Online.DataAccess.Enums
{
    public enum SettingKeys
    {
        CurrentUploadDirectory = 0,
        ShelfLifeWarningThreshold = 1,
        SynchronizationRangeDefault = 2,
        SynchronizationRangeMaximum = 3,
    }
}
