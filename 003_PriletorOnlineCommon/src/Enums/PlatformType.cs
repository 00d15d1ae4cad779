/*
 * Platforms are numbered from 1, so 0 names no member. Each title holds a different setting name
 * for its platform.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum PlatformType
    {
        [Title("GOOGLE_MAPS_ANDROID_API_KEY")]
        Android = 1,
        [Title("GOOGLE_MAPS_IOS_API_KEY")]
        Ios = 2,
        [Title("GOOGLE_MAPS_UWP_API_KEY")]
        Uwp = 3
    }
}
