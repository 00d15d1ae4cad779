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
                string str = (string)key.GetValue("");
                string str1 = str;
                int num = 0;
                for (int i = 0; i < 2; i++)
                {
                    num = str1.LastIndexOf("\\");
                    str1 = str1.Substring(0, num);
                }
                str1 += @"\SYSCFG\SYSCFG.DAT";

                if (File.Exists(str1))
                {
                    strSYSCFGPath = str1;
                }
                else
                {
                    str1 = str;
                    num = str1.LastIndexOf("\\");
                    str1 = str1.Substring(0, num);
                    str1 += @"\LWMainExePath.txt";
                    if (File.Exists(str1))
                    {
                        System.IO.StreamReader file = File.OpenText(str1);
                        while (!file.EndOfStream)
                        {
                            if (file.ReadLine().Equals("User Rights: Admin"))
                            {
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
