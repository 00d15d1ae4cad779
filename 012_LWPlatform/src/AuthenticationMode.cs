namespace LWPlatform
{
    /// <summary>
    /// Why ReAuthenticationForm asks for the user again: to verify the user (SEC_VERIFY_PROC) or
    /// to resume after the system time-out (SEC_RESUME_PROC).
    /// </summary>
    public enum AuthenticationMode
    {
        NONE,
        SYSTEMTIMEOUT,
        REAUTHENTICATION
    }
}
