using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LWPlatform
{
    /// <summary>
    /// Checks a user against the accounts of this workstation (the "LOCALGROUP" authentication
    /// type) and logs the service errors that carry no LWError detail.
    /// </summary>
    internal class Authentication : IDisposable
    {
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Token of the last user accepted by AuthenticateWorkstationUser, closed by Dispose.
        /// </summary>
        private IntPtr userToken = IntPtr.Zero;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Validates the user name and password against the local accounts of this workstation.
        /// </summary>
        /// <returns>True if Windows accepts the password for the local account.</returns>
        public bool AuthenticateWorkstationUser(string userName, string password)
        {
            ReleaseToken();
            return LogonUser(userName, ".", password ?? string.Empty, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out userToken);
        }

        /// <summary>
        /// Logs an exception of a platform service call for the given class; the message names
        /// the method, the service and the kind of exception.
        /// </summary>
        public static void LogError(Exception ex, string securityLevel, string logType, string className, string message)
        {
            LWErrorHandler.LogErrorToDB(ex.Message, securityLevel, logType, Application.ProductName,
                Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                className, message);
        }

        private void ReleaseToken()
        {
            if (userToken != IntPtr.Zero)
            {
                CloseHandle(userToken);
                userToken = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            ReleaseToken();
        }
    }
}
