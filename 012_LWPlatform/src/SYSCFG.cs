/*
 * Derives the SYSCFG.DAT path from the executable registered as LocalServer32 under a fixed CLSID.
 * It first tries two folders above that executable, then falls back to a LWMainExePath.txt file
 * next to it. Returns the path, an empty string if neither source yields one, or null if the key
 * is missing or any step throws.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace LWPlatform
{
    /// <summary>
    /// SYSCFG registry Key
    /// </summary>
    internal static class SYSCFG
    {
        /// <summary>
        /// Obtains SYSCFG.DAT file.
        /// </summary>
        /// <returns>Represents SYSCFG.DAT file.</returns>
        internal static string Read()
        {
            RegistryKey regRoot = Registry.ClassesRoot;
            string strKey = @"CLSID\{0923C1E1-BBFD-4945-BEF3-AE6E17592902}\LocalServer32";
            RegistryKey key = regRoot.OpenSubKey(strKey);
            if (key == null) return null;
            try
            {
                string strSYSCFGPath = "";
                string serverPath = (string)key.GetValue("");
                string candidatePath = serverPath;
                int lastBackslash = 0;
                // Each pass cuts off the last backslash and everything after it, so
                // C:\App\bin\srv.exe becomes C:\App\bin and then C:\App. A path with fewer than
                // two backslashes makes Substring throw, which ends in the catch.
                for (int i = 0; i < 2; i++)
                {
                    lastBackslash = candidatePath.LastIndexOf("\\");
                    candidatePath = candidatePath.Substring(0, lastBackslash);
                }
                candidatePath += @"\SYSCFG\SYSCFG.DAT";

                if (File.Exists(candidatePath))
                {
                    strSYSCFGPath = candidatePath;
                }
                else
                {
                    candidatePath = serverPath;
                    lastBackslash = candidatePath.LastIndexOf("\\");
                    candidatePath = candidatePath.Substring(0, lastBackslash);
                    candidatePath += @"\LWMainExePath.txt";
                    if (File.Exists(candidatePath))
                    {
                        System.IO.StreamReader file = File.OpenText(candidatePath);
                        while (!file.EndOfStream)
                        {
                            if (file.ReadLine().Equals("User Rights: Admin"))
                            {
                                // The line after the first "User Rights: Admin" marker is joined
                                // to the suffix without a separator, so it must end in a
                                // backslash. Unlike the first candidate, this path is returned
                                // without an existence check.
                                strSYSCFGPath = file.ReadLine();
                                strSYSCFGPath += @"System\SYSCFG\SYSCFG.DAT";
                                break;
                            }
                        }
                    }
                }
                return strSYSCFGPath;
            }
            catch (Exception eX)
            {
                LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
                return null;
            }
        }
    }
}
