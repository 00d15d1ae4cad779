namespace LWPlatform
{
    /// <summary>
    /// Raised by LogonForm with true when the workstation is locked by the system time-out and
    /// with false once the user may go on.
    /// </summary>
    public delegate void SystemTimeOutForClient(bool isTimeOut);
}
