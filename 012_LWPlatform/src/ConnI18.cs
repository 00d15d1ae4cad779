/*
 * Finds the path of the LWI18NRES.mdb database from a COM class's LocalServer32 registry entry. It
 * first looks two folders above the folder of the registered server executable. If no database is
 * there, it uses a folder read from an LWMainExePath.txt file beside that executable. It returns
 * null when the key is missing or any step throws (the exception is logged first), and an empty
 * string when neither place yields a path.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace LWPlatform
{
    internal static class ConnI18
    {
        internal static string Read()
        {
            RegistryKey rkey = Registry.ClassesRoot;
            string rkeyPath = @"CLSID\{0923C1E1-BBFD-4945-BEF3-AE6E17592902}\LocalServer32";
            RegistryKey ck = rkey.OpenSubKey(rkeyPath);
            if (ck == null)
            {
                return null;
            }

            try
            {
                string DBPath = "";
                // GetValue with an empty name reads the key's default value. If that value is
                // null, the next LastIndexOf call throws and the method ends in the catch block.
                string strLocalServerPath = (string)ck.GetValue("");
                string candidatePath = strLocalServerPath;
                int intLen;
                // Each pass cuts off the last backslash segment, so C:\A\B\C\D\srv.exe becomes
                // C:\A\B after three passes. A path with fewer than three backslashes gives
                // LastIndexOf -1, and Substring throws.
                for (int Node = 0; Node < 3; Node++)
                {
                    intLen = candidatePath.LastIndexOf(@"\");
                    candidatePath = candidatePath.Substring(0, intLen);
                }
                candidatePath = candidatePath + @"\LWI18NRES.mdb";
                if (System.IO.File.Exists(candidatePath))
                {
                    DBPath = candidatePath;
                }
                else
                {
                    candidatePath = strLocalServerPath;
                    intLen = candidatePath.LastIndexOf(@"\");
                    candidatePath = candidatePath.Substring(0, intLen);
                    candidatePath = candidatePath + @"\LWMainExePath.txt";
                    if (System.IO.File.Exists(candidatePath))
                    {
                        StreamReader SRI18N = System.IO.File.OpenText(candidatePath);
                        // Looks for the exact line User Rights: Admin and takes the following line
                        // as the folder, without checking that the file exists. If the marker is
                        // the last line, ReadLine returns null and the result is just
                        // \LWI18NRES.mdb.
                        while (!SRI18N.EndOfStream)
                        {
                            string readLine = SRI18N.ReadLine();
                            if (readLine.Equals(@"User Rights: Admin"))
                            {
                                DBPath = SRI18N.ReadLine();
                                DBPath = DBPath + @"\LWI18NRES.mdb";
                                break;
                            }
                        }
                    }
                }
                return DBPath;
            }
            catch (Exception excep)
            {
                LWErrorHandler.LogErrorToDB(excep, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return null;
            }
        }
    }
}
