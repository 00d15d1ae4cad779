/*
 * Holds shared values: an HTTP header name and a message length limit.
 */
namespace Priletor.Online.Data.Service.Utils
{
    public static class Constants
    {
        public const string SecureTokenHttpHeader = "serviceSecureToken";
        public const int ErrorMessageMaxLength = 3500;
    }
}
