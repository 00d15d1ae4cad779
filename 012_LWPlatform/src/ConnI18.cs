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
                string strLocalServerPath = (string)ck.GetValue("");
                string s1 = strLocalServerPath;
                int intLen;
                for (int Node = 0; Node < 3; Node++)
                {
                    intLen = s1.LastIndexOf(@"\");
                    s1 = s1.Substring(0, intLen);
                }
                s1 = s1 + @"\LWI18NRES.mdb";
                if (System.IO.File.Exists(s1))
                {
                    DBPath = s1;
                }
                else
                {
                    s1 = strLocalServerPath;
                    intLen = s1.LastIndexOf(@"\");
                    s1 = s1.Substring(0, intLen);
                    s1 = s1 + @"\LWMainExePath.txt";
                    if (System.IO.File.Exists(s1))
                    {
                        StreamReader SRI18N = System.IO.File.OpenText(s1);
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
