/*
 * Holds static settings shared by every LogonForm instance: time values, the authentication type
 * and display flags, all starting at zero, empty or false, plus a struct for reading when the user
 * last gave input.
 */
using System.Windows.Forms;
using System.Data.SqlClient;
using System.DirectoryServices;
using Microsoft.Win32;
using PRILETOR.LWServiceDataContracts;
using PRILETOR.LWActivityMonitor;



namespace LWPlatform
{
  public partial class LogonForm : System.Windows.Forms.Form
  {
        private static int nShutDownTime = 0;
        private static int nLockTime = 0;
        private static int nActivityLockTime = 0;
        private static string strAuthenticationType = "";
        private static bool bSingleSignOn = false;
        private static bool IsTimeOut = false;
        private static bool bHideLanguageListBox = false;
        private static bool bHideDatabaseListBox = false;

        /// <summary>
        /// Matches the Win32 LASTINPUTINFO layout of two 4-byte ints, so its size is 8 bytes.
        /// </summary>
        internal struct LASTINPUTINFO
        {
            public int cbSize;
            public int dwTime;
        }
  }
}
