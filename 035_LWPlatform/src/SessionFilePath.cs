/*
 * Finds an executable path from the default value of a fixed CLSID's LocalServer32 key under
 * HKEY_CLASSES_ROOT. It first tries the registered path with three trailing segments removed, and
 * if that is not an existing file it reads LWMainExePath.txt beside the registered exe. A missing
 * key, or any exception, which is logged, gives null.
 */
using LWPlatform;
using Microsoft.Win32;
using System;
using System.IO;

namespace LWPlatform
{
    internal static class SessionFilePath
    {
        public static string Read()
        {
            try
            {
                RegistryKey classesRoot = Registry.ClassesRoot;
                string name = @"CLSID\{0923C1E1-BBFD-4945-BEF3-AE6E17592902}\LocalServer32";
                RegistryKey registryKey = classesRoot.OpenSubKey(name);
                if (registryKey == null)
                    return null;

                string pathToExe = "";
                var returnValue = (string)registryKey.GetValue("");
                string pathWithoutExeName = returnValue;
                int index;
                // Each pass drops the last backslash segment, so C:\A\B\C\D\app.exe becomes
                // C:\A\B; a missing default value or fewer than three backslashes makes this
                // throw, and the catch turns that into null.
                for (int i = 0; i < 3; i++)
                {
                    index = pathWithoutExeName.LastIndexOf(@"\");
                    pathWithoutExeName = pathWithoutExeName.Substring(0, index);
                }
                // Kept as the result when neither the file check nor the text file yields a path.
                pathToExe = pathWithoutExeName;

                if (File.Exists(pathWithoutExeName))
                {
                    pathToExe = pathWithoutExeName;
                }
                else
                {
                    // a file created during install contains the full exe path with exe file name.
                    pathWithoutExeName = returnValue;
                    // Removing only the exe name leaves its folder, where the text file is looked
                    // for.
                    index = pathWithoutExeName.LastIndexOf(@"\");
                    pathWithoutExeName = pathWithoutExeName.Substring(0, index);
                    pathWithoutExeName = pathWithoutExeName + @"\LWMainExePath.txt";

                    if (File.Exists(pathWithoutExeName))
                    {
                        using (StreamReader file = File.OpenText(pathWithoutExeName))
                        {
                            while (!file.EndOfStream)
                            {
                                var rights = file.ReadLine();
                                if (rights.Equals("User Rights: Admin"))
                                {
                                    // May be null if the marker is the last line.
                                    pathToExe = file.ReadLine(); //next line is one we want.
                                    break;
                                }
                            }
                        }
                    }
                }

                return pathToExe;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.NL.ToString());
                return null;
            }
        }
    }
}
