/*
 * Fixed timing values in seconds: 300 is five minutes, 3600 one hour.
 */
namespace Priletor.Online.License.Service
{
    public static class Constants
    {
        public const int UpdateLicensesIntervalInSeconds = 300;
        public const int MaxLicenseReadTimeoutSeconds = 3600;
    }
}
