/*
 * Rewrites the running application's own .config file on disk through XML DOM edits, then calls
 * ConfigurationManager.RefreshSection so later reads in the same process pick up the new values.
 * SetValue first runs SetInitialConnection, which makes sure a configSections block exists and
 * writes a connectionStrings block holding only a SYSCONFIGCS entry built from
 * AppSpec.SYSCFGFilePath. SetValue then takes a table from BuildConnecionStrings, replaces
 * connectionStrings with one entry per row, and adds exceptionManagement, its section declaration
 * and a runtime probing block when they are absent. Each step reloads and saves the same path,
 * AppDomain's ConfigurationFile, so each load sees what the previous save wrote. The other methods
 * add a root xmlns attribute, or protect and unprotect the connectionStrings section through the
 * Configuration API, and most of them log failures to LWErrorHandler.LogErrorToDB instead of
 * throwing.
 */
using System;
using System.Xml;
using System.Configuration;
using System.IO;
using System.Data;

namespace LWPlatform
{
    public class ConfigFile
    {
        /// <summary>
        /// Returns true only when the whole rewrite finishes; any exception along the way is logged
        /// and gives false, and saves made before the failure stay on disk.
        /// </summary>
        public bool SetValue()
        {
            try
            {
                // Runs first so that a connectionStrings block with SYSCONFIGCS has been saved and
                // refreshed before GetConnectionStrings is called below.
                SetInitialConnection();

                BuildConnecionStrings objCfg = new BuildConnecionStrings();
                System.Data.DataTable dtConfigSettings;

                // Each row needs name, connectionString and providerName columns; a missing column
                // makes the DataRow indexer throw, which lands in the catch, while a DBNull value
                // becomes an empty attribute through ToString.
                dtConfigSettings = objCfg.GetConnectionStrings();
                
                FileInfo fi = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                XmlDocument XmlFile = new XmlDocument();
                // Load the .config file
                XmlFile.Load(fi.FullName);
                // Clear Configuration section
                XmlNode objOldNode = XmlFile.SelectSingleNode("/configuration/connectionStrings/add[@name='SYSCONFIGCS']");
                if (objOldNode != null)
                {
                    // Removes the whole connectionStrings parent that holds SYSCONFIGCS, not just
                    // that add element, then saves so the reload below starts without it.
                    objOldNode.ParentNode.ParentNode.RemoveChild(objOldNode.ParentNode);
                    XmlFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    ConfigurationManager.RefreshSection("connectionStrings");
                }
                objOldNode = null;

                // Clear Configuration section
                XmlDocument XmlTempFile = new XmlDocument();
                // A fresh document is loaded from disk so it reflects the save above; XmlFile is
                // not edited again after this point.
                XmlTempFile.Load(fi.FullName);
                // SelectSingleNode returns only the first match, so this removes at most one
                // connectionStrings block per call.
                XmlNode objNode = XmlTempFile.SelectSingleNode("/configuration/connectionStrings");
                if (objNode != null)
                {
                    objNode.ParentNode.RemoveChild(objNode);
                    XmlTempFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    ConfigurationManager.RefreshSection("connectionStrings");
                }

                // Write Configuration Settings in config file
                XmlElement newConfigSections = XmlTempFile.CreateElement("connectionStrings");

                // An empty table leaves an empty connectionStrings element. For a row with name
                // "A", connectionString "X" and providerName "P", the loop builds an add element
                // with name="A" connectionString="X" providerName="P", and XmlDocument escapes any
                // special characters when saving.
                foreach (DataRow dr in dtConfigSettings.Rows)
                {
                    XmlElement newElement = XmlTempFile.CreateElement("add");
                    XmlAttribute newName = XmlTempFile.CreateAttribute("name");
                    newName.Value = dr["name"].ToString();
                    newElement.SetAttributeNode(newName);
                    XmlAttribute newValue = XmlTempFile.CreateAttribute("connectionString");
                    newValue.Value = dr["connectionString"].ToString();
                    newElement.SetAttributeNode(newValue);
                    XmlAttribute newProvider = XmlTempFile.CreateAttribute("providerName");
                    newProvider.Value = dr["providerName"].ToString();
                    newElement.SetAttributeNode(newProvider);
                    newConfigSections.AppendChild(newElement);
                    newElement = null;
                    newName = null;
                    newValue = null;
                    newProvider = null;
                }
                // The new block becomes the last child of the configuration root, so its position
                // can differ from where the removed block sat.
                XmlTempFile.DocumentElement.InsertAfter(newConfigSections, XmlTempFile.DocumentElement.LastChild);
                newConfigSections = null;

                // An existing exceptionManagement element is left as it is; only a missing one
                // gets the mode="on" element with its single publisher child.
                if (XmlTempFile.SelectSingleNode("/configuration/exceptionManagement") == null)
                {
                    XmlElement newConfigExceptionMgmt = XmlTempFile.CreateElement("exceptionManagement");

                    XmlAttribute newName = XmlTempFile.CreateAttribute("mode");
                    newName.Value = "on";
                    newConfigExceptionMgmt.SetAttributeNode(newName);

                    XmlElement newElement = XmlTempFile.CreateElement("publisher");
                    XmlAttribute newValue;

                    newValue = XmlTempFile.CreateAttribute("assembly");
                    newValue.Value = "JalvoNix";
                    newElement.SetAttributeNode(newValue);
                    newValue = XmlTempFile.CreateAttribute("type");
                    newValue.Value = "JalvoNix.ExceptionXMLPublisher";
                    newElement.SetAttributeNode(newValue);
                    newValue = XmlTempFile.CreateAttribute("include");
                    newValue.Value = "*";
                    newElement.SetAttributeNode(newValue);
                    newValue = XmlTempFile.CreateAttribute("exceptionFormat");
                    newValue.Value = "xml";
                    newElement.SetAttributeNode(newValue);
                    newConfigExceptionMgmt.AppendChild(newElement);

                    XmlTempFile.DocumentElement.InsertAfter(newConfigExceptionMgmt, XmlTempFile.DocumentElement.LastChild);
                    newConfigExceptionMgmt = null;
                    newName = null;
                    newElement = null;
                    newValue = null;
                }

                // The declaration goes under configSections, which SetInitialConnection creates
                // when it is missing; if configSections were still absent, SelectSingleNode would
                // return null and AppendChild would throw into the catch.
                if (XmlTempFile.SelectSingleNode("/configuration/configSections/section[@name='exceptionManagement']") == null)
                {
                    XmlElement newConfigExceptionSection = XmlTempFile.CreateElement("section");

                    XmlAttribute attName = XmlTempFile.CreateAttribute("name");
                    attName.Value = "exceptionManagement";
                    newConfigExceptionSection.SetAttributeNode(attName);

                    XmlAttribute attType = XmlTempFile.CreateAttribute("type");
                    attType.Value = "JalvoNix.ExceptionManagerSectionHandler,JalvoNix";
                    newConfigExceptionSection.SetAttributeNode(attType);

                    XmlTempFile.SelectSingleNode("/configuration/configSections").AppendChild(newConfigExceptionSection);

                    newConfigExceptionSection = null;
                    attName = null;
                    attType = null;
                }

                // Added only when no runtime element exists. The probing privatePath is a
                // semicolon-separated list of subfolders under the application base that the
                // runtime searches for assemblies.
                if (XmlTempFile.SelectSingleNode("/configuration/runtime") == null)
                {
                    XmlElement newConfigSectionRuntime = XmlTempFile.CreateElement("runtime");
                    XmlElement newConfigSectionAssemblyBidning = XmlTempFile.CreateElement("assemblyBinding", "urn:schemas-microsoft-com:asm.v1");
                    XmlAttribute attrbinding = XmlTempFile.CreateAttribute("xmlns");
                    // The assemblyBinding element is recognised by the runtime only in this
                    // namespace, so it and its probing child are created in it; the xmlns
                    // attribute matches that namespace.
                    attrbinding.Value = "urn:schemas-microsoft-com:asm.v1";
                    newConfigSectionAssemblyBidning.SetAttributeNode(attrbinding);

                    XmlElement newConfigSectionProbing = XmlTempFile.CreateElement("probing", "urn:schemas-microsoft-com:asm.v1");
                    XmlAttribute attrprobing = XmlTempFile.CreateAttribute("privatePath");
                    attrprobing.Value = "bin;Release;System";
                    newConfigSectionProbing.SetAttributeNode(attrprobing);

                    newConfigSectionAssemblyBidning.AppendChild(newConfigSectionProbing);
                    newConfigSectionRuntime.AppendChild(newConfigSectionAssemblyBidning);
                    XmlTempFile.DocumentElement.InsertAfter(newConfigSectionRuntime, XmlTempFile.DocumentElement.LastChild);
                    // This save and refresh happen inside the branch; the save below writes the
                    // same document again together with the other changes.
                    XmlTempFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    ConfigurationManager.RefreshSection("runtime");

                    newConfigSectionRuntime = null;
                    newConfigSectionAssemblyBidning = null;
                    attrbinding = null;
                    newConfigSectionProbing = null;
                    attrprobing = null;
                }
                // Writes the connectionStrings and exceptionManagement edits, which until now
                // existed only in memory.
                XmlTempFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                ConfigurationManager.RefreshSection("configSections");
                ConfigurationManager.RefreshSection("connectionStrings");
                ConfigurationManager.RefreshSection("exceptionManagement");

                XmlTempFile = null;
                XmlFile = null;

                // Forces a collection after the documents and nodes above have been set to null.
                GC.Collect();

                return true;
            }
            catch (Exception Ex)
            {
                // Every catch in this class logs with the same HIGH level and ERROR type, passed
                // as their enum names in string form.
                Error.SECURITY_LEVEL secLevel = LWPlatform.Error.SECURITY_LEVEL.HIGH;
                Error.LOG_TYPE log_Type = LWPlatform.Error.LOG_TYPE.ERROR;
                string strSecLeveltype = secLevel.ToString();
                string strlogtype = log_Type.ToString();
                LWErrorHandler.LogErrorToDB(Ex, strSecLeveltype, strlogtype);
                return false;
            }
        }

        /// <summary>
        /// Returns true once the SYSCONFIGCS block is saved; exceptions are logged and give false.
        /// </summary>
        private bool SetInitialConnection()
        {
            try
            {
                FileInfo fi = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                XmlDocument XmlFile = new XmlDocument();
                // Load the .config file
                XmlFile.Load(fi.FullName);

                // When missing, creates configSections with a single dataConfiguration section
                // declaration and saves it right away, before the connectionStrings work below.
                if (XmlFile.SelectSingleNode("/configuration/configSections") == null)
                {
                    XmlElement newConfigSections = XmlFile.CreateElement("configSections");
                    XmlElement newSection = XmlFile.CreateElement("section");
                    XmlAttribute newname = XmlFile.CreateAttribute("name");
                    newname.Value = "dataConfiguration";
                    newSection.SetAttributeNode(newname);
                    XmlAttribute newtype = XmlFile.CreateAttribute("type");
                    newtype.Value = "Microsoft.Practices.EnterpriseLibrary.Data.Configuration.DatabaseSettings, Microsoft.Practices.EnterpriseLibrary.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null";
                    newSection.SetAttributeNode(newtype);
                    newConfigSections.AppendChild(newSection);
                    // configSections has to be the first child of configuration, so it is
                    // prepended.
                    XmlFile.DocumentElement.PrependChild(newConfigSections);
                    // Saving here matters because XmlTempFile is loaded from disk further down and
                    // would not see an unsaved configSections.
                    XmlFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    ConfigurationManager.RefreshSection("configSections");

                    newConfigSections = null;
                    newname = null;
                    newtype = null;
                }

                // Clear Configuration section
                XmlNode objOldNode = XmlFile.SelectSingleNode("/configuration/connectionStrings/add[@name='SYSCONFIGCS']");
                // Same removal as in SetValue: the parent connectionStrings of an existing
                // SYSCONFIGCS entry is removed as a whole.
                if (objOldNode != null)
                {
                    objOldNode.ParentNode.ParentNode.RemoveChild(objOldNode.ParentNode);
                    XmlFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    ConfigurationManager.RefreshSection("connectionStrings");

                }
                objOldNode = null;

                // Clear Configuration section
                XmlDocument XmlTempFile = new XmlDocument();
                // Reloaded after the saves above, so it contains the new configSections and no
                // SYSCONFIGCS block.
                XmlTempFile.Load(fi.FullName);
                XmlNode objNode = XmlTempFile.SelectSingleNode("/configuration/connectionStrings");
                if (objNode != null)
                {
                    objNode.ParentNode.RemoveChild(objNode);
                    XmlTempFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                    ConfigurationManager.RefreshSection("connectionStrings");
                }

                // Write Configuration Settings in config file
                XmlElement newConfigSections1 = XmlTempFile.CreateElement("connectionStrings");

                XmlElement newElement1 = XmlTempFile.CreateElement("add");

                XmlAttribute newName = XmlTempFile.CreateAttribute("name");
                newName.Value = "SYSCONFIGCS";
                newElement1.SetAttributeNode(newName);

                XmlAttribute newValue = XmlTempFile.CreateAttribute("connectionString");
                // The data source is appended to the provider prefix without quoting; for example,
                // a SYSCFGFilePath of C:\data\sys.mdb gives a string ending in "Data
                // Source=C:\data\sys.mdb".
                newValue.Value = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AppSpec.SYSCFGFilePath;
                newElement1.SetAttributeNode(newValue);

                XmlAttribute newProvider = XmlTempFile.CreateAttribute("providerName");
                newProvider.Value = "System.Data.OleDb";
                newElement1.SetAttributeNode(newProvider);
                newConfigSections1.AppendChild(newElement1);

                // The single-entry block goes at the end of the root, after the configSections
                // that was prepended above.
                XmlTempFile.DocumentElement.InsertAfter(newConfigSections1, XmlTempFile.DocumentElement.LastChild);
                XmlTempFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                ConfigurationManager.RefreshSection("connectionStrings");

                fi = null;
                XmlFile = null;
                XmlTempFile = null;
                objOldNode = null;
                objNode = null;
                newConfigSections1 = null;
                newElement1 = null;
                newName = null;
                newValue = null;
                newProvider = null;

                GC.Collect();
                return true;
            }
            catch (Exception Ex)
            {
                Error.SECURITY_LEVEL secLevel = LWPlatform.Error.SECURITY_LEVEL.HIGH;
                Error.LOG_TYPE log_Type = LWPlatform.Error.LOG_TYPE.ERROR;
                string strSecLeveltype = secLevel.ToString();
                string strlogtype = log_Type.ToString();
                LWErrorHandler.LogErrorToDB(Ex, strSecLeveltype, strlogtype);
                return false;
            }
        }

        /// <summary>
        /// Encrypts the connectionStrings section of the configuration derived from the current
        /// config file path; errors are logged and not rethrown.
        /// </summary>
        private void EncryptConnectionStrings()
        {
            try
            {
                // OpenExeConfiguration(string) expects the executable path, so ".config" is cut
                // from the lowercased config path, e.g. "C:\App\App.exe.config" becomes
                // "c:\app\app.exe".
                System.Configuration.Configuration oConfig =
                    ConfigurationManager.OpenExeConfiguration(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.ToLower().Replace(".config", ""));

                ConfigurationSection section = oConfig.GetSection("connectionStrings");

                // A read-only section is left unencrypted, and nothing is saved.
                if (section != null && !section.IsReadOnly())
                {
                    section.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider");
                    section.SectionInformation.ForceSave = true;
                    // ForceSave together with Full mode writes the protected section out even when
                    // the API would otherwise treat it as unchanged.
                    oConfig.Save(ConfigurationSaveMode.Full);
                }
            }
            catch (Exception Ex)
            {
                Error.SECURITY_LEVEL secLevel = LWPlatform.Error.SECURITY_LEVEL.HIGH;
                Error.LOG_TYPE log_Type = LWPlatform.Error.LOG_TYPE.ERROR;
                string strSecLeveltype = secLevel.ToString();
                string strlogtype = log_Type.ToString();
                LWErrorHandler.LogErrorToDB(Ex, strSecLeveltype, strlogtype);
            }
        }

        /// <summary>
        /// Adds a default xmlns attribute to the configuration root if it has none and then always
        /// saves; unlike the other methods it has no catch, so load or save errors reach the
        /// caller.
        /// </summary>
        private void writeConfig()
        {
            FileInfo fi = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            XmlDocument XmlFile = new XmlDocument();
            // Load the .config file
            XmlFile.Load(fi.FullName);

            // The cast gives null when the file has no configuration root, and the Attributes
            // access below would then throw.
            XmlElement sessionState = ((XmlElement)XmlFile.SelectSingleNode("/configuration"));

            if (sessionState.Attributes["xmlns"] == null)
            {
                // Create new Attribute object.
                XmlAttribute newAttribute = XmlFile.CreateAttribute("xmlns");

                // Set the value of Attribute.
                newAttribute.Value = "http://schemas.microsoft.com/.NetConfiguration/v1.0";

                // Add Attribute to XmlElement.
                sessionState.SetAttributeNode(newAttribute);
            }
            XmlFile.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            ConfigurationManager.RefreshSection("configuration");
        }

        /// <summary>
        /// When blnProtect is true the connectionStrings section is encrypted with the RSA
        /// provider, and when false it is decrypted; the file is saved only when the protection
        /// state actually changes.
        /// </summary>
        private void EncryptDecryptConfigFile(bool blnProtect)
        {
            string strProvider = "RSAProtectedConfigurationProvider";
            System.Configuration.Configuration module = null;
            ConnectionStringsSection section = null;

            try
            {
                //Read configSections from the configuration file. 
                module = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                if (module != null)
                {

                    bool blnChanged = false;
                    // The cast throws InvalidCastException into the catch if connectionStrings is
                    // bound to a different section type.
                    section = (ConnectionStringsSection)module.GetSection("connectionStrings");

                    if (section != null)
                    {

                        //Encrypt or decrypt, and specify the provider. 
                        if (!section.ElementInformation.IsLocked && !section.SectionInformation.IsLocked)
                        {

                            if (blnProtect)
                            {

                                // Protecting an already protected section is skipped, so repeated
                                // calls with true do no further writes.
                                if (!section.SectionInformation.IsProtected)
                                {

                                    blnChanged = true;
                                    section.SectionInformation.ProtectSection(strProvider);
                                }
                            }
                            else
                            {

                                // Likewise, unprotecting is skipped when the section is already in
                                // plain text.
                                if (section.SectionInformation.IsProtected)
                                {
                                    blnChanged = true;
                                    section.SectionInformation.UnprotectSection();
                                }
                            }
                        }

                        //Save the encrypted section to the configuration file. 
                        if (blnChanged)
                        {

                            // Modified mode writes only changed sections; ForceSave makes sure the
                            // protection change is counted as one, and the refresh makes later
                            // reads in this process see the new state.
                            section.SectionInformation.ForceSave = true;
                            module.Save(ConfigurationSaveMode.Modified);
                            ConfigurationManager.RefreshSection("connectionStrings");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Error.SECURITY_LEVEL secLevel = LWPlatform.Error.SECURITY_LEVEL.HIGH;
                Error.LOG_TYPE log_Type = LWPlatform.Error.LOG_TYPE.ERROR;
                string strSecLeveltype = secLevel.ToString();
                string strlogtype = log_Type.ToString();
                LWErrorHandler.LogErrorToDB(Ex, strSecLeveltype, strlogtype);
            }
        }
    }
}
