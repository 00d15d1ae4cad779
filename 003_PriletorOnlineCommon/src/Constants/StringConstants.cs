/*
 * Key text for validation errors, and the code AD for Active Directory authentication.
 */
namespace Priletor.Online.Common.Constants
{
    public static class StringConstants
    {
        public const string VALIDATION_ERROR = "validation_error";
        public const string ACTIVE_DIRECTORY_AUTHENTICATION_TYPE = "AD";
    }
}
