/*
 * Finds the application's base configuration folder and its connection settings by reading
 * ApplicationSpec.xml, from the startup folder or from a folder the caller gives. Each reader
 * takes the first attribute of named elements, fills LogonInfo with the values or with fixed
 * defaults, and stores the LICENSE_SERVER value in one static field. The path properties build
 * their results from that field, so they only point into a real folder after a successful
 * ReadAppSpec or WriteToAppSpec. WriteToAppSpec changes the folder by rewriting the file and the
 * field together.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace LWPlatform
{
    /// <summary>
    /// Contains all Constant paths read from the application spec
    /// </summary>
    public static class AppSpec
    {
        //It contains the path of SYSCFG.DAT file
        public static string SYSCFGFilePath
        {
            // Appends the fixed SYSCFG subfolder and file name to the folder read from
            // LICENSE_SERVER. For a base folder B this gives B\SYSCFG\SYSCFG.DAT.
            get
            {
                return strSYSCFGFilePath + @"\SYSCFG\SYSCFG.DAT";
            }
        }

        /// <summary>
        /// Gives the LWI18NRES.mdb file directly inside the base folder. This is built separately
        /// from the LogonInfo.I18NFilePath value that ReadAppSpec sets.
        /// </summary>
        public static string I18NFilePath
        {
            get { return strSYSCFGFilePath + @"\LWI18NRES.mdb"; }
        }

        //Containes the Path of Application Control file
        public static string ControlFilePath
        {
            // Returns the base folder itself, with no file name added.
            get { return strSYSCFGFilePath; }
        }

        //Member variable to hold the Sysconfg File path.
        //Any read or any write should be done on the above property.
        static string strSYSCFGFilePath = "";

        /// <summary>
        /// Function reads the App spec xml file that is structured to follow the application spec for 
        /// the application
        /// </summary>
        public static bool ReadAppSpec()
        {
            //Get the property of application level settings
            string strAppSpecFile = ""; //Reads the path from the app spec file
            // Each of these holds the raw text of an attribute until it is checked for emptiness
            // and converted.
            string strLicensePath = String.Empty;
            string strConfigFileRefreshFlag = String.Empty;
            string strLaunchDelayTime = String.Empty;
            string strPathTAuthentication = string.Empty;
            string strPathTAuthenticationTCP = string.Empty;
            // Holds the checksum version text. It is overwritten before being converted, and the
            // default of 1 for a missing or empty value is set directly on LogonInfo further down.
            string strCheckSumVersioningFlag = "1"; //CheckSumVersion is 1 by default.
            try
            {
                //Getting AppSpec file name and path
                strAppSpecFile = Application.StartupPath;
                // Application.StartupPath has no trailing separator, so the backslash is added
                // here: startup folder S gives S\ApplicationSpec.xml.
                strAppSpecFile += @"\ApplicationSpec.xml";

                // With no spec file, nothing in LogonInfo or the base folder changes, and the
                // method returns false.
                if (System.IO.File.Exists(strAppSpecFile))
                {
                    //Load the Application spec file
                    XmlDocument appSpecDoc = new XmlDocument();
                    // A malformed file throws here and ends in the catch, which logs the exception
                    // and returns false.
                    appSpecDoc.Load(strAppSpecFile);

                    //read the license path from the file
                    strLicensePath = appSpecDoc.SelectSingleNode("//LICENSE_SERVER").Attributes.Item(0).FirstChild.Value;

                    System.Xml.XmlNode Config = appSpecDoc.SelectSingleNode("//APPCONFIG");
                    if (Config != null)
                    {
                        // As with every element below, only the first attribute is read.
                        strConfigFileRefreshFlag = Config.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strConfigFileRefreshFlag))
                        {
                            // Convert.ToBoolean accepts only "true" or "false", ignoring case.
                            // Text such as "1" throws, and the method returns false. An empty
                            // value leaves IsConfigFileRefresh as it was, since no default is set
                            // for it.
                            LogonInfo.IsConfigFileRefresh = Convert.ToBoolean(strConfigFileRefreshFlag);
                        }
                    }

                    System.Xml.XmlNode launchDelay = appSpecDoc.SelectSingleNode("//LSESSION6");
                    if (launchDelay != null)
                    {
                        strLaunchDelayTime = launchDelay.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strLaunchDelayTime))
                        {
                            // A value of "2500" gives 2500. Non-numeric text throws and the method
                            // returns false. A missing element or empty value gives 4000.
                            LogonInfo.LSession6LaunchDelayTime = Convert.ToInt32(strLaunchDelayTime);
                        }
                        else
                        {
                            LogonInfo.LSession6LaunchDelayTime = 4000;
                        }
                    }
                    else
                    {
                        LogonInfo.LSession6LaunchDelayTime = 4000;
                    }

                    //Read the platform server Path from the AppSpec
                    System.Xml.XmlNode PathTAuthentication = appSpecDoc.SelectSingleNode("//PLATFORM_SERVER_PATH");
                    if (PathTAuthentication != null)
                    {
                        strPathTAuthentication = PathTAuthentication.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strPathTAuthentication))
                        {
                            // A missing element or empty value is only logged, and reading goes
                            // on. PlatformServerPath then keeps its earlier value.
                            LogonInfo.PlatformServerPath = Convert.ToString(strPathTAuthentication);
                        }
                        else
                        {
                            LWErrorHandler.LogErrorToFile("Platform server path not found in ApplicationSpec", Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.INFORMATION.ToString(),
                                Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "AppSpec.cs", "ReadAppSpec");
                        }
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToFile("Platform server path not found in ApplicationSpec", Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.INFORMATION.ToString(),
                            Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "AppSpec.cs", "ReadAppSpec");
                    }

                    //Read the platform server TCP port from the AppSpec
                    System.Xml.XmlNode PathTAuthenticationTCP = appSpecDoc.SelectSingleNode("//PLATFORM_SERVER_PORT_TCP");
                    if (PathTAuthenticationTCP != null)
                    {
                        strPathTAuthenticationTCP = PathTAuthenticationTCP.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strPathTAuthenticationTCP))
                        {
                            // The port is kept as text. A missing element or empty value becomes
                            // "8990".
                            LogonInfo.PlatformServerPort = Convert.ToString(strPathTAuthenticationTCP);
                        }
                        else
                        {
                            LogonInfo.PlatformServerPort = "8990";
                        }
                    }
                    else
                    {
                        LogonInfo.PlatformServerPort = "8990";
                    }

                    //Read the Checksum Versioning flag from AppSpec
                    System.Xml.XmlNode xmlNodeCheckSumVersioningFlag = appSpecDoc.SelectSingleNode("//CHECKSUMVERSION");
                    if (xmlNodeCheckSumVersioningFlag != null)
                    {
                        strCheckSumVersioningFlag = xmlNodeCheckSumVersioningFlag.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strCheckSumVersioningFlag))
                        {
                            // The text "2" gives version 2. A missing element or empty value gives
                            // 1.
                            LogonInfo.CurrentChecksumVersionNumber = Convert.ToInt32(strCheckSumVersioningFlag);
                        }
                        else
                        {
                            LogonInfo.CurrentChecksumVersionNumber = 1;
                        }
                    }
                    else
                    {
                        LogonInfo.CurrentChecksumVersionNumber = 1;
                    }

                    //If it os failed return false
                    if (String.IsNullOrEmpty(strLicensePath))
                        return false;
                    // From here on, the path properties build on this folder. A LICENSE_SERVER
                    // value of B also makes LogonInfo.I18NFilePath B\LWI18NRES.xml.
                    strSYSCFGFilePath = strLicensePath;
                    LogonInfo.I18NFilePath = strSYSCFGFilePath + @"\LWI18NRES.xml";
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception raised above, including a failed conversion, is logged here
                // instead of reaching the caller.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.EXCEPTION.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the Application spec from the location given
        /// </summary>
        /// <param name="strFilePath">Folder that holds the application spec file</param>
        /// <returns></returns>
        public static bool ReadAppSpec(string strFilePath)
        {
            // These locals mirror the ones in the parameterless overload. There is no checksum
            // one, because this overload does not read CHECKSUMVERSION and leaves
            // CurrentChecksumVersionNumber as it was.
            string strLicensePath = string.Empty;
            string strConfigFileRefreshFlag = string.Empty;
            string strLaunchDelayTime = string.Empty;
            string strPathTAuthentication = string.Empty;
            string strPathTAuthenticationTCP = string.Empty;
            // Apart from the folder and the missing checksum step, the steps, defaults and failure
            // behaviour match the parameterless overload.
            try
            {
                //Getting AppSpec file name and path
                strFilePath += @"\ApplicationSpec.xml";

                // Only the local copy of the path is extended, so the caller's string is
                // unchanged. Folder F is looked up as F\ApplicationSpec.xml.
                if (System.IO.File.Exists(strFilePath))
                {
                    //Load the Application spec file
                    XmlDocument appSpecDoc = new XmlDocument();
                    appSpecDoc.Load(strFilePath);

                    //read the license path from the file
                    strLicensePath = appSpecDoc.SelectSingleNode("//LICENSE_SERVER").Attributes.Item(0).FirstChild.Value;

                    System.Xml.XmlNode Config = appSpecDoc.SelectSingleNode("//APPCONFIG");
                    if (Config != null)
                    {
                        strConfigFileRefreshFlag = Config.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strConfigFileRefreshFlag))
                        {
                            // An empty value leaves IsConfigFileRefresh unchanged. Text other than
                            // true or false throws and ends in the catch.
                            LogonInfo.IsConfigFileRefresh = Convert.ToBoolean(strConfigFileRefreshFlag);
                        }
                    }

                    //Read the launch delay from the AppSpec
                    System.Xml.XmlNode launchDelay = appSpecDoc.SelectSingleNode("//LSESSION6");
                    if (launchDelay != null)
                    {
                        strLaunchDelayTime = launchDelay.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strLaunchDelayTime))
                        {
                            // Numeric text is used as given. An absent element or empty value
                            // gives 4000.
                            LogonInfo.LSession6LaunchDelayTime = Convert.ToInt32(strLaunchDelayTime);
                        }
                        else
                        {
                            LogonInfo.LSession6LaunchDelayTime = 4000;
                        }
                    }
                    else
                    {
                        LogonInfo.LSession6LaunchDelayTime = 4000;
                    }

                    //Read the platform server Path from the AppSpec
                    System.Xml.XmlNode PathTAuthentication = appSpecDoc.SelectSingleNode("//PLATFORM_SERVER_PATH");
                    if (PathTAuthentication != null)
                    {
                        strPathTAuthentication = PathTAuthentication.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strPathTAuthentication))
                        {
                            // A missing element or empty value is logged and PlatformServerPath is
                            // left untouched.
                            LogonInfo.PlatformServerPath = Convert.ToString(strPathTAuthentication);
                        }
                        else
                        {
                            LWErrorHandler.LogErrorToFile("Platform server path not found in ApplicationSpec", Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.INFORMATION.ToString(),
                                Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "AppSpec.cs", "ReadAppSpec");
                        }
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToFile("Platform server path not found in ApplicationSpec", Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.INFORMATION.ToString(),
                            Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "AppSpec.cs", "ReadAppSpec");
                    }

                    //Read the platform server port from the AppSpec
                    System.Xml.XmlNode PathTAuthenticationTCP = appSpecDoc.SelectSingleNode("//PLATFORM_SERVER_PORT_TCP");
                    if (PathTAuthenticationTCP != null)
                    {
                        strPathTAuthenticationTCP = PathTAuthenticationTCP.Attributes.Item(0).FirstChild.Value;
                        if (!string.IsNullOrEmpty(strPathTAuthenticationTCP))
                        {
                            // The default when the element is missing or empty is the text "8990".
                            LogonInfo.PlatformServerPort = Convert.ToString(strPathTAuthenticationTCP);
                        }
                        else
                        {
                            LogonInfo.PlatformServerPort = "8990";
                        }
                    }
                    else
                    {
                        LogonInfo.PlatformServerPort = "8990";
                    }
                    //If it os failed return false
                    if (String.IsNullOrEmpty(strLicensePath))
                        return false;
                    // Both the base folder and LogonInfo.I18NFilePath come from the LICENSE_SERVER
                    // value of the file in the given folder.
                    strSYSCFGFilePath = strLicensePath;
                    LogonInfo.I18NFilePath = strSYSCFGFilePath + @"\LWI18NRES.xml";
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Logs the exception and reports failure. The base folder keeps its previous value
                // unless the failure came after it was assigned.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.EXCEPTION.ToString());
                return false;
            }
        }

        /// <summary>
        /// Function would write the sysconfg file path to the app spec
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static bool WriteToAppSpec(string FilePath)
        {
            //Parameters required to write the path to the app spec
            string strAppSpecFile = ""; //Reads the path from the app spec file
            // The spec file is always looked for in the startup folder, not in a folder given to
            // ReadAppSpec(string).
            try
            {
                //Getting AppSpec file name and path, which is same as the executing assemlby
                //Find the start up path
                strAppSpecFile = Application.StartupPath;
                strAppSpecFile += @"\ApplicationSpec.xml";
                // Without the file, nothing is written and the base folder is unchanged.
                if (System.IO.File.Exists(strAppSpecFile))
                {
                    //Load the Application spec file
                    XmlDocument appSpecDoc = new XmlDocument();
                    appSpecDoc.Load(strAppSpecFile);
                    //read the node value of license server
                    XmlAttributeCollection attColl = appSpecDoc.SelectSingleNode("//LICENSE_SERVER").Attributes;
                    // Replaces the text of the first attribute only. Every other element and
                    // setting in the document is kept as loaded.
                    attColl.Item(0).FirstChild.Value = FilePath;

                    // The whole document is written back over the file. A save failure, for
                    // example a read-only file, ends in the catch before the base folder is
                    // changed.
                    appSpecDoc.Save(strAppSpecFile);

                    // The base folder is set only after the save succeeds, so the file and the
                    // field stay in step. LogonInfo values, including I18NFilePath, are not
                    // re-read here.
                    strSYSCFGFilePath = attColl.Item(0).FirstChild.Value;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.CRITICAL.ToString(), Error.LOG_TYPE.EXCEPTION.ToString());
                return false;
            }
        }
    }
}
