/*
 * Keeps translated UI strings in a process-wide cache and answers lookups by string ID or by
 * default text. LocalizeConn fills the shared static DataSet with one language's rows and the rows
 * stored under that language plus 1000. The rows come from the I18N XML file when
 * LogonInfo.DatabaseName is empty and from the I18NLocalStrings table otherwise. The GetLocalText
 * methods then read that cache, preferring the plus-1000 row, while language 97 bypasses the cache
 * and returns language-0 text with the string ID appended. Database lookups reconnect the session
 * proxy on service faults, and most failures are logged or swallowed so callers get the default
 * text, 0 or null.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using PRILETOR.LWServiceDataContracts;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Reflection;

namespace LWPlatform
{
    /// <summary>
    /// All state is static and shared by every caller, including the instance methods, which only
    /// read it; LocalizeConn has to run for a language before cache lookups can find its rows.
    /// </summary>
    public class Localize
    {
        #region Declaration

        /// <summary>
        /// Backing store for LanguageID; LocalizeConn overwrites it on each call and the static
        /// GetLocalText reads it, so the last language loaded wins.
        /// </summary>
        static int nID = 0;
        /// <summary>
        /// Cache that holds a single table named I18NStrings; rows for every language loaded so far
        /// accumulate in it, and lookups reach it both by that name and as Tables[0].
        /// </summary>
        static DataSet dsLocal = new DataSet();
        /// <summary>
        /// Languages already loaded. A first call for a language loads it; later calls only refresh
        /// it, and only in database mode.
        /// </summary>
        static List<int> existingLanguageList = new List<int>();
        /// <summary>
        /// Shared Database handle that each database path reassigns; when a reconnect fails, the
        /// next query uses whatever value was left here.
        /// </summary>
        static Database db = null;
        #endregion

        #region Function
        /// <summary>
        /// Local language method
        /// </summary>
        /// <param name="Language_ID"></param>
        public static void LocalizeConn(int Language_ID)
        {
            DataRow[] arrRow = new DataRow[1];
            try
            {
                // Set first, so the static GetLocalText switches to this language even when the
                // load below throws.
                LanguageID = Language_ID;
                // The ID is recorded before loading, so a load that throws is not repeated as a
                // first load on a later call.
                if (!existingLanguageList.Contains(Language_ID))
                {
                    existingLanguageList.Add(Language_ID);
                    // An empty or null database name means strings come from the XML file.
                    if (LogonInfo.DatabaseName == string.Empty || LogonInfo.DatabaseName == null)
                    {
                        // When the table already exists, new rows are appended by copying columns
                        // 0 to 2 by position, so the existing table's column order has to match
                        // STRID, LANGID, LOCALTEXT. When it does not exist, a copy of the XML
                        // table is added, keeping its I18NStrings name.
                        if (dsLocal.Tables.Count > 0)
                        {
                            // Returns rows for both the language and its plus-1000 variant, but
                            // each row is labelled with the base language ID.
                            DataTable dtLocalStrings = GetLocalStringsFromLangID(Convert.ToString(LanguageID));
                            DataRow drNew = null;
                            foreach (DataRow dr in dtLocalStrings.Rows)
                            {
                                drNew = dsLocal.Tables["I18NStrings"].NewRow();
                                drNew[0] = dr[0];
                                drNew[1] = dr[1];
                                drNew[2] = dr[2];
                                dsLocal.Tables["I18NStrings"].Rows.Add(drNew);
                            }
                        }
                        else
                            dsLocal.Tables.Add(GetLocalStringsFromLangID(Convert.ToString(LanguageID)).Copy());
                    }
                    else
                    {
                        // Database mode uses the parameterless CreateDatabase overload, unlike the
                        // lookups further down, which pass a connection string from the session
                        // proxy.
                        db = LogonInfo.CreateDatabase();
                        // For example, LanguageID 7 gives 1007, so the query returns the rows of
                        // both 7 and 1007.
                        int EditLanguageID = 1000 + LanguageID;
                        var localString = "Select * from I18NLocalStrings Where  LangID =" + LanguageID + " OR LangID =" + EditLanguageID;

                        System.Data.Common.DbConnection dbCon = db.CreateConnection();
                        System.Data.Common.DbDataAdapter da = db.GetDataAdapter();

                        System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(localString);


                        // The adapter opens and closes the connection itself during Fill when it
                        // is closed.
                        dbCmd.Connection = dbCon;
                        da.SelectCommand = dbCmd;
                        // Fill appends to an existing table that has no primary key, so the rows
                        // are added next to those of other languages.
                        if (dsLocal.Tables.Contains("I18NStrings"))
                        {
                            da.Fill(dsLocal.Tables["I18NStrings"]);
                        }
                        else
                        {
                            // The table is created with the same name the XML path uses, so the
                            // lookups by name and by index both find it.
                            dsLocal.Tables.Add(new DataTable("I18NStrings"));
                            da.Fill(dsLocal.Tables["I18NStrings"]);
                        }
                    }
                }
                else
                {
                    // A repeat call in database mode checks whether the database holds more rows
                    // for this language pair than the cache.
                    if (LogonInfo.DatabaseName != string.Empty && LogonInfo.DatabaseName != null)
                    {
                        // Nothing is refreshed until some earlier call has created the cache
                        // table.
                        if (dsLocal != null && dsLocal.Tables.Count > 0)
                        {
                            int EditLanguageID = 1000 + LanguageID;
                            // Cached rows for the language and its plus-1000 ID, for example
                            // LangID 7 or 1007.
                            DataRow[] drFilteredLang = dsLocal.Tables["I18NStrings"].Select("LangID =" + LanguageID + " OR LangID =" + EditLanguageID);
                            DataSet dsCountLang = new DataSet();
                            db = LogonInfo.CreateDatabase();

                            var localString = "Select * from I18NLocalStrings Where  LangID =" + LanguageID + " OR LangID =" + EditLanguageID;

                            System.Data.Common.DbConnection dbCon = db.CreateConnection();
                            System.Data.Common.DbDataAdapter da = db.GetDataAdapter();

                            System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(localString);


                            dbCmd.Connection = dbCon;
                            da.SelectCommand = dbCmd;

                            // Filling an empty DataSet creates Tables[0] holding the current
                            // database rows, used here only for their count.
                            da.Fill(dsCountLang);
                            // The cache is reloaded only when the database count is larger. For
                            // example, 120 cached rows against 125 in the database triggers a
                            // reload; equal or smaller counts leave the cache unchanged, so a
                            // changed text with the same row count is not picked up here.
                            if (dsCountLang.Tables[0].Rows.Count > drFilteredLang.Length)
                            {
                                int indexValue;
                                foreach (DataRow dr in drFilteredLang)
                                {
                                    // Each row is located in the live collection and marked
                                    // deleted.
                                    indexValue = dsLocal.Tables["I18NStrings"].Rows.IndexOf(dr);
                                    dsLocal.Tables["I18NStrings"].Rows[indexValue].Delete();
                                }
                                // Removes the marked rows so the refill below does not sit next to
                                // stale copies.
                                dsLocal.Tables["I18NStrings"].AcceptChanges();
                                // Appends the full current set for both IDs.
                                da.Fill(dsLocal.Tables["I18NStrings"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here; the message is neither logged nor rethrown, so the caller
                // cannot tell that the load failed.
                string strMsg = "";
                strMsg = ex.Message.ToString();
            }
        }

        /// <summary>
        /// Static wrapper over nID; this is the language the one-argument-pair GetLocalText uses.
        /// </summary>
        private static int LanguageID
        {
            set { nID = value; }
            get { return nID; }
        }

        /// <summary>
        /// To Get Local text by calling aftre base connection created and gets LanguageID
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="strDefaultText"></param>
        public static string GetLocalText(int ID, string strDefaultText)
        {
            // Returned unchanged when nothing matches or an exception occurs.
            string strTranslatedText = strDefaultText;
            DataRow[] arrRow = new DataRow[1];
            try
            {
                // Language 97 skips the cache and reads language-0 text through
                // GetDesignLocalString, tagging the result with its ID. For example, ID 15 with
                // design text "Save" returns "Save (15)"; with no design text it returns the
                // default plus " (15)".
                if (LanguageID == 97)
                {
                    string strLocalString = null;
                    if (ID > 0)
                    {
                        strLocalString = GetDesignLocalString(ID);
                        if (strLocalString != null && strLocalString != String.Empty)
                            strTranslatedText = strLocalString + " (" + ID + ")";
                        else
                            strTranslatedText = strDefaultText + " (" + ID + ")";
                    }
                    else
                    {
                        // Without a positive ID, the ID is looked up from the default text. Only a
                        // positive result with non-empty design text changes the output, and that
                        // output carries the found ID in parentheses.
                        int localStringID = GetLocalStringID(strDefaultText);
                        if (localStringID > 0)
                        {
                            strLocalString = GetDesignLocalString(localStringID);
                            if (strLocalString != null && strLocalString != String.Empty)
                                strTranslatedText = strLocalString + " (" + localStringID + ")";
                        }
                        else if (localStringID == 0)
                            strTranslatedText = strDefaultText;
                    }
                }
                else
                {
                    // Any other language reads the cache, which LocalizeConn must already have
                    // filled for LanguageID.
                    if (dsLocal != null && dsLocal.Tables.Count > 0)
                    {
                        // Looks for the edited language row first, then the base language row.
                        arrRow = dsLocal.Tables[0].Select("LangID=" + (LanguageID + 1000).ToString() + " AND StrID=" + ID.ToString());
                        // Falls back to the base language row. For example, LanguageID 7 and ID 42
                        // try LangID=1007 AND StrID=42 first, then LangID=7 AND StrID=42.
                        if (arrRow.Length == 0)
                            arrRow = dsLocal.Tables[0].Select("LangID=" + LanguageID.ToString() + " AND StrID=" + ID.ToString());
                        // The text is taken from column 2 by position. The XML-built table has
                        // LOCALTEXT there, and the database fill follows the column order of
                        // I18NLocalStrings. If several rows match, the first one is used.
                        if (arrRow.Length != 0 && arrRow[0].ItemArray.Length != 0)
                            strTranslatedText = arrRow[0].ItemArray[2].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed and the default text is returned.
                string strMsg = "";
                strMsg = ex.Message.ToString();
            }
            return strTranslatedText;
        }

        /// <summary>
        /// Same resolution as the static overload, but the language comes from the argument, and
        /// nID is neither read nor changed. Cache lookups only succeed if LocalizeConn has already
        /// loaded languageID.
        /// </summary>
        public string GetLocalText(int languageID, int strID, string strDefaultText)
        {
            string strTranslatedText = strDefaultText;
            DataRow[] arrRow = new DataRow[1];
            try
            {
                // The 97 branch gives the same "text (ID)" result as the static overload.
                if (languageID == 97)
                {
                    string strLocalString = null;
                    if (strID > 0)
                    {
                        strLocalString = GetDesignLocalString(strID);
                        if (strLocalString != null && strLocalString != String.Empty)
                            strTranslatedText = strLocalString + " (" + strID + ")";
                        else
                            strTranslatedText = strDefaultText + " (" + strID + ")";
                    }
                    else
                    {
                        int localStringID = GetLocalStringID(strDefaultText);
                        if (localStringID > 0)
                        {
                            strLocalString = GetDesignLocalString(localStringID);
                            if (strLocalString != null && strLocalString != String.Empty)
                                strTranslatedText = strLocalString + " (" + localStringID + ")";
                        }
                        else if (localStringID == 0)
                            strTranslatedText = strDefaultText;
                    }
                }
                else
                {
                    if (dsLocal != null && dsLocal.Tables.Count > 0)
                    {
                        // For example, languageID 3 and strID 8 look up LangID=1003 first, then
                        // LangID=3.
                        arrRow = dsLocal.Tables[0].Select("LangID=" + (languageID + 1000).ToString() + " AND StrID=" + strID.ToString());
                        if (arrRow.Length == 0)
                            arrRow = dsLocal.Tables[0].Select("LangID=" + languageID.ToString() + " AND StrID=" + strID.ToString());
                        if (arrRow.Length != 0 && arrRow[0].ItemArray.Length != 0)
                            strTranslatedText = arrRow[0].ItemArray[2].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                string strMsg = "";
                strMsg = ex.Message.ToString();
            }
            return strTranslatedText;
        }

        /// <summary>
        /// Resolves a translation from the default text alone: it finds the string ID for that
        /// text, then looks the ID up in the cache.
        /// </summary>
        public string GetLocalTextFromDefaultText(int languageID, string strDefaultText)
        {
            string strTranslatedText = strDefaultText;
            DataRow[] arrRow = new DataRow[1];
            try
            {
                // In database mode this finds the StrID whose language-1 text equals the trimmed
                // default and that also has a row in languageID. In XML mode it matches the text
                // against languageID's own entries. Any failure gives 0.
                int strID = GetLocalStringID(languageID, strDefaultText);
                // For 97, a positive ID gives "design text (ID)" or "default (ID)". Otherwise the
                // method falls back to the language-0 text search, as the other overloads do.
                if (languageID == 97)
                {
                    string strLocalString = null;
                    if (strID > 0)
                    {
                        strLocalString = GetDesignLocalString(strID);
                        if (strLocalString != null && strLocalString != String.Empty)
                            strTranslatedText = strLocalString + " (" + strID + ")";
                        else
                            strTranslatedText = strDefaultText + " (" + strID + ")";
                    }
                    else
                    {
                        int localStringID = GetLocalStringID(strDefaultText);
                        if (localStringID > 0)
                        {
                            strLocalString = GetDesignLocalString(localStringID);
                            if (strLocalString != null && strLocalString != String.Empty)
                                strTranslatedText = strLocalString + " (" + localStringID + ")";
                        }
                        else if (localStringID == 0)
                            strTranslatedText = strDefaultText;
                    }
                }
                else
                {
                    // Only a positive ID is looked up in the cache; 0 means the text was not
                    // found, and the default is kept.
                    if (strID > 0)
                    {
                        if (dsLocal != null && dsLocal.Tables.Count > 0)
                        {
                            arrRow = dsLocal.Tables[0].Select("LangID=" + (languageID + 1000).ToString() + " AND StrID=" + strID.ToString());
                            if (arrRow.Length == 0)
                                arrRow = dsLocal.Tables[0].Select("LangID=" + languageID.ToString() + " AND StrID=" + strID.ToString());
                            // Count() on the array is the same test as Length in the other
                            // overloads.
                            if (arrRow.Count() > 0 && arrRow[0].ItemArray.Length != 0)
                                strTranslatedText = arrRow[0].ItemArray[2].ToString();
                        }
                    }
                    else if (strID == 0)
                        strTranslatedText = strDefaultText;
                }
            }
            catch (Exception ex)
            {
                string strMsg = "";
                strMsg = ex.Message.ToString();
            }
            return strTranslatedText;
        }

        /// <summary>
        /// Gets Language name by calling base connection has been created and may or may not gets LangID
        /// </summary>
        /// <param name="LogonLangID"></param>
        /// <returns></returns>
        public static string GetLanguage(int LogonLangID)
        {
            // An empty string is returned when the file is missing or the lookup throws.
            string strLanguageName = string.Empty;
            try
            {
                // Language names always come from the XML file, whatever the database mode.
                if (File.Exists(LogonInfo.I18NFilePath))
                {
                    // Matches LANGUAGE elements under LANGUAGES whose ID attribute equals the
                    // number's decimal text, so 7 matches ID="7" but not "07".
                    var result = from b in XDocument.Load(LogonInfo.I18NFilePath).Descendants("LANGUAGES").Descendants("LANGUAGE")
                                 where b.Attributes("ID").Any(f => (string)f == Convert.ToString(LogonLangID))
                                 select b;
                    if (result != null)
                    {
                        // Takes the NAME attribute of the first match. When nothing matches, First
                        // throws, and the catch logs the exception and returns the empty string.
                        strLanguageName = result.Attributes("NAME").First().Value;
                    }
                }
                else
                {
                    // The missing file is logged at Debug level and the empty name is returned.
                    LWErrorHandler.LogErrorToFile("LWI18NRES.XML not found", Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Debug.ToString(), "", Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWSessionManagement.cs", "GetLanguageName");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Error.ToString());
                return strLanguageName;
            }
            return strLanguageName;
        }

        /// <summary>
        /// Calls when base connection not created and returns id only from xml
        /// </summary>
        /// <param name="localtext"></param>
        /// <returns></returns>
        private static int GetLocalStringID(string localtext)
        {
            // Stays 0 when nothing is found.
            int liStrID = 0;
            try
            {
                //When database not exists, get the string from xml
                if (string.IsNullOrEmpty(LogonInfo.DatabaseName))
                {
                    // XML mode searches the LOCALSTRING entries of every LANGID element, whatever
                    // their language.
                    if (File.Exists(LogonInfo.I18NFilePath))
                    {
                        // The text comparison is exact and case-sensitive with no trimming. No
                        // match makes First throw, and the general catch then returns 0.
                        var result = from b in XDocument.Load(LogonInfo.I18NFilePath).Descendants("LANGID").Descendants("LOCALSTRING")
                                     where b.Attribute("LOCALTEXT").Value == localtext
                                     select b;
                        if (result != null)
                        {
                            liStrID = Convert.ToInt32(result.Attributes("STRID").First().Value);
                        }
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToFile("LWI18NRES.XML file not exixts", Error.SECURITY_LEVEL.MediumPriority.ToString(),
                                 Error.LOG_TYPE.Warning.ToString(), "LWPlatformService", Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWSessionManagement.cs", "GetLocalStringID");
                    }
                }
                else
                {
                    //When database exists,Get the string from table
                    db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                    string strLocal = "Select StrID from I18NLocalStrings Where LangID = 0 AND LocalText =" + db.BuildParameterName("LocalText");
                    System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(strLocal);
                    db.AddInParameter(dbCmd, "LocalText", DbType.String, localtext.Trim());
                    // ExecuteScalar gives null when no row matches, and Convert.ToInt32 turns null
                    // into 0.
                    liStrID = Convert.ToInt32(db.ExecuteScalar(dbCmd));
                }
                return liStrID;
            }
            catch (System.ServiceModel.FaultException<LWError> faultex)
            {
                // On a session fault the proxy is asked to reconnect. If reconnecting fails, the
                // fault detail is logged to the database; if it succeeds, the method calls itself
                // again with the same text.
                if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    // Detail carries the service-side LWError fields written into the log entry.
                    var details = faultex.Detail;
                    if (details != null)
                        LWErrorHandler.LogErrorToDB(details.ErrorMessage, Error.SECURITY_LEVEL.MediumPriority.ToString(),
                      Error.LOG_TYPE.Fatal.ToString(), details.ApplicationName, details.AssemblyName, details.AssemblyVersion, details.ClassName,
                      ("Method:" + details.MethodName) + ", ServiceName:Session, ExceptionType:FaultException<LWError>");

                }
                else
                {
                    GetLocalStringID(localtext);
                }
            }
            catch (System.ServiceModel.FaultException faultexception)
            {
                // A plain FaultException is caught after FaultException<LWError>, which derives
                // from it, so typed faults reach the handler above first.
                if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogError(faultexception, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetLocalStringID, ServiceName:Session, ExceptionType:FaultException");
                }
                else
                {
                    GetLocalStringID(localtext);
                }

            }
            catch (System.ServiceModel.CommunicationObjectFaultedException commObjFaultedEx)
            {
                // This handler must come before the CommunicationException one, because
                // CommunicationObjectFaultedException derives from it.
                if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogError(commObjFaultedEx, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetLocalStringID, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
                else
                {
                    GetLocalStringID(localtext);
                }
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                // Catches any remaining communication failures, with the same reconnect-or-log
                // choice.
                if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogError(commEx, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetLocalStringID, ServiceName:Session, ExceptionType:CommunicationException");
                }
                else
                {
                    GetLocalStringID(localtext);
                }
            }
            catch (Exception ex)
            {
                // Anything else is logged as a low-priority warning and yields 0.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LowPriority.ToString(), Error.LOG_TYPE.Warning.ToString());
                return 0;
            }
            // Reached after any of the ServiceModel handlers.
            return 0;
        }


        /// <summary>
        /// Gets Strid from xml by calling base connection not created which have LangID
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="localtext"></param>
        /// <returns></returns>
        private static int GetLocalStringID(int langID, string localtext)
        {
            int liStrID = 0;
            try
            {
                if (string.IsNullOrEmpty(LogonInfo.DatabaseName))
                {
                    // XML mode limits the search to the LANGID element whose ID equals langID,
                    // then looks for an exact LOCALTEXT match. No match makes First throw, and the
                    // outer catch returns 0.
                    if (File.Exists(LogonInfo.I18NFilePath))
                    {
                        //When database not exists, get the string from xml
                        var result = from b in XDocument.Load(LogonInfo.I18NFilePath).Descendants("LANGID").Where(b => b.Attribute("ID").Value == Convert.ToString(langID)).Descendants("LOCALSTRING")
                                     where b.Attribute("LOCALTEXT").Value == localtext
                                     select b;
                        if (result != null)
                        {
                            liStrID = Convert.ToInt32(result.Attributes("STRID").First().Value);
                        }
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToFile("LWI18NRES.XML file not exixts", Error.SECURITY_LEVEL.MediumPriority.ToString(),
                                 Error.LOG_TYPE.Warning.ToString(), "LWPlatformService", Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWSessionManagement.cs", "GetLocalStringID");
                    }
                }
                else
                {
                    //When database exists,Get the string from table
                    try
                    {
                        // Only creating the database handle is guarded here, so a successful
                        // reconnect can recreate it and the query below can still run. If
                        // reconnecting fails, db keeps its earlier value; a null value then ends
                        // in the outer catch with 0.
                        db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                    }
                    catch (System.ServiceModel.FaultException<LWError> faultex)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            var details = faultex.Detail;
                            if (details != null)
                                LWErrorHandler.LogErrorToDB(details.ErrorMessage, Error.SECURITY_LEVEL.MediumPriority.ToString(),
                          Error.LOG_TYPE.Fatal.ToString(), details.ApplicationName, details.AssemblyName, details.AssemblyVersion, details.ClassName,
                          ("Method:" + details.MethodName) + ", ServiceName:Session, ExceptionType:FaultException<LWError>");

                        }
                        else
                        {
                            // This second attempt is not guarded, so a further failure goes to the
                            // outer catch.
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }
                    }
                    catch (System.ServiceModel.FaultException faultexception)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            LogError(faultexception, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetLocalStringID, ServiceName:Session, ExceptionType:FaultException");
                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }

                    }
                    catch (System.ServiceModel.CommunicationObjectFaultedException commObjFaultedEx)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            LogError(commObjFaultedEx, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetLocalStringID, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }
                    }
                    catch (System.ServiceModel.CommunicationException commEx)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            LogError(commEx, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetDesignLocalString, ServiceName:Session, ExceptionType:CommunicationException");
                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }
                    }
                    // Joins a language-1 text to the same StrID in the target language. For
                    // example, langID 7 and text "Save" return the StrID of the language-1 "Save"
                    // row, but only if language 7 has a row with that StrID.
                    var strLocal = "Select StrID from I18NLocalStrings Where  LangID ='" + langID + "' AND strid in (Select StrID from I18NLocalStrings Where  LangID =1 AND LocalText = " + db.BuildParameterName("LocalText") + ")";
                    System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(strLocal);
                    db.AddInParameter(dbCmd, "LocalText", DbType.String, localtext.Trim());
                    // No matching row gives null, which Convert.ToInt32 turns into 0.
                    liStrID = Convert.ToInt32(db.ExecuteScalar(dbCmd));
                }
                return liStrID;
            }
            catch (Exception ex)
            {
                // Every failure, including one from a retried connection, is logged as an error
                // and yields 0.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LowPriority.ToString(), Error.LOG_TYPE.Error.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Gets value from I18NLocalStrings Table which has been queried to get Local text from strID
        /// 
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        private static string GetDesignLocalString(int strID)
        {
            string strTranslatedText = null;
            // Fixed at 0, so this method always returns language-0 text.
            Int32 LangId = 0;
            try
            {
                //When database not exists, get the string from xml
                if (string.IsNullOrEmpty(LogonInfo.DatabaseName))
                {
                    // XML mode reads the LANGID element with ID "0" and the LOCALSTRING whose
                    // STRID equals strID.
                    if (File.Exists(LogonInfo.I18NFilePath))
                    {
                        var result = from b in XDocument.Load(LogonInfo.I18NFilePath).Descendants("LANGID").Where(b => b.Attribute("ID").Value == Convert.ToString(LangId)).Descendants("LOCALSTRING")
                                     where b.Attribute("STRID").Value == Convert.ToString(strID)
                                     select b;
                        if (result != null)
                        {
                            // No match makes First throw, and the catch returns null.
                            strTranslatedText = result.Attributes("LOCALTEXT").First().Value;
                        }
                    }
                    else
                    {
                        // The message is passed through GetLocalText with ID 0, so it is logged
                        // translated if the cache holds a StrID 0 row, and as given otherwise.
                        LWErrorHandler.LogErrorToFile(GetLocalText(0, "LWI18NRES.XML file not exixts"), Error.SECURITY_LEVEL.MediumPriority.ToString(),
                                 Error.LOG_TYPE.Warning.ToString(), "LWPlatformService", Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWSessionManagement.cs", "GetDesignLocalString");
                    }
                }
                else
                {
                    // Same guarded handle creation, with reconnect and one retry, as in
                    // GetLocalStringID(int, string).
                    try
                    {
                        db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                    }
                    catch (System.ServiceModel.FaultException<LWError> faultex)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            var details = faultex.Detail;
                            if (details != null)
                                LWErrorHandler.LogErrorToDB(details.ErrorMessage, Error.SECURITY_LEVEL.MediumPriority.ToString(),
                          Error.LOG_TYPE.Fatal.ToString(), details.ApplicationName, details.AssemblyName, details.AssemblyVersion, details.ClassName,
                          ("Method:" + details.MethodName) + ", ServiceName:Session, ExceptionType:FaultException<LWError>");

                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }
                    }
                    catch (System.ServiceModel.FaultException faultexception)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            LogError(faultexception, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetDesignLocalString, ServiceName:Session, ExceptionType:FaultException");
                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }

                    }
                    catch (System.ServiceModel.CommunicationObjectFaultedException commObjFaultedEx)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            LogError(commObjFaultedEx, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetDesignLocalString, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }
                    }
                    catch (System.ServiceModel.CommunicationException commEx)
                    {
                        if (!ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                        {
                            LogError(commEx, Error.SECURITY_LEVEL.MediumPriority.ToString(), Error.LOG_TYPE.Fatal.ToString(), "Localize", "Method:GetDesignLocalString, ServiceName:Session, ExceptionType:CommunicationException");
                        }
                        else
                        {
                            db = LogonInfo.CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString(LogonInfo.DatabaseName));
                        }
                    }

                    // Both values are integers joined into the SQL text.
                    string strLocal = "Select LocalText from I18NLocalStrings Where  StrID =" + strID.ToString() + " AND LangID=" + LangId;
                    // Convert.ToString turns a missing row (null) or DBNull into an empty string,
                    // which callers treat the same as null.
                    strTranslatedText = Convert.ToString(db.ExecuteScalar(CommandType.Text, strLocal));

                }
                return strTranslatedText;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LowPriority.ToString(), Error.LOG_TYPE.Error.ToString());
                // Errors are logged and give null, which the GetLocalText methods treat as "no
                // design text".
                return null;
            }
        }

        /// <summary>
        /// Generate dataTable value from session
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLanguageList()
        {
            // Returned even when the proxy is null or a call throws, in which case it may hold no
            // rows or only some of them.
            DataTable dtLanguageList = new DataTable();
            try
            {
                // Columns created without a type are string columns, so the IDs are stored as
                // text.
                DataColumn dc = new DataColumn("LANGNAME");
                dtLanguageList.Columns.Add(dc);
                dc = new DataColumn("LANGID");
                dtLanguageList.Columns.Add(dc);

                // Without an authentication proxy the result has its two columns and no rows.
                if (LogonInfo.TheAuthenticationProxy != null)
                {
                    List<LWLanguage> Language = new List<LWLanguage>();
                    // A single service call; its result is copied into a list before the rows are
                    // built.
                    Language.AddRange(LogonInfo.TheAuthenticationProxy.GetLanguageList());
                    DataRow dr;

                    foreach (LWLanguage lang in Language)
                    {
                        dr = dtLanguageList.NewRow();
                        dr["LANGID"] = lang.LanguageID;
                        dr["LANGNAME"] = lang.LanguageName;

                        dtLanguageList.Rows.Add(dr);
                    }

                    // Language IDs 97 and 99 are removed from the user-facing list. Each call
                    // removes at most one row.
                    dtLanguageList = RemoveLang97And99FromList(dtLanguageList, "97");
                    dtLanguageList = RemoveLang97And99FromList(dtLanguageList, "99");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LowPriority.ToString(), Error.LOG_TYPE.Warning.ToString());
            }
            return dtLanguageList;
        }

        /// <summary>
        /// Removes the first row whose LANGID text equals strLangId. The table is changed in place
        /// and also returned.
        /// </summary>
        private static DataTable RemoveLang97And99FromList(DataTable dtLanguageList, string strLangId)
        {

            DataRow[] drSelectedRows = null;
            try
            {
                // Column names in the filter are resolved without regard to case, so "LangID"
                // finds the LANGID column. The value is quoted because the column holds strings.
                drSelectedRows = dtLanguageList.Select("LangID='" + strLangId + "'");
                // Only the first match is removed, so duplicate rows for the same ID stay.
                if (drSelectedRows.Length != 0)
                {
                    int rowIndex = dtLanguageList.Rows.IndexOf(drSelectedRows[0]);
                    dtLanguageList.Rows[rowIndex].Delete();
                    // Delete only marks the row as deleted; AcceptChanges removes it from Rows so
                    // callers do not see it.
                    dtLanguageList.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LowPriority.ToString(), Error.LOG_TYPE.Warning.ToString());
            }

            return dtLanguageList;
        }

        /// <summary>
        /// generate datatable value from xml file
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        private static DataTable GetLocalStringsFromLangID(string langID)
        {
            int EditLanguageID;
            // The table is named I18NStrings so that, once added to dsLocal, it is found by the
            // name LocalizeConn uses.
            DataTable dt = new DataTable("I18NStrings");
            try
            {

                // Typed Int32 columns let the numeric filters in GetLocalText compare LANGID and
                // STRID as numbers.
                DataColumn dc = new DataColumn("STRID", Type.GetType("System.Int32"));
                dt.Columns.Add(dc);
                dc = new DataColumn("LANGID", Type.GetType("System.Int32"));
                dt.Columns.Add(dc);
                dc = new DataColumn("LOCALTEXT", Type.GetType("System.String"));
                dt.Columns.Add(dc);

                // A non-numeric langID throws here, and the catch returns the table with its
                // columns but no rows.
                EditLanguageID = 1000 + Convert.ToInt32(langID);

                if (File.Exists(LogonInfo.I18NFilePath))
                {
                    // Selects the LANGID elements whose ID is the language or the language plus
                    // 1000, for example "7" and "1007", then all their LOCALSTRING entries.
                    var result = XDocument.Load(LogonInfo.I18NFilePath).Descendants("LANGID").Where(b => b.Attribute("ID").Value == langID || b.Attribute("ID").Value == Convert.ToString(EditLanguageID)).Descendants("LOCALSTRING");
                    DataRow dr = null;
                    foreach (var element in result)
                    {
                        dr = dt.NewRow();
                        dr["STRID"] = Convert.ToInt32(element.Attribute("STRID").Value);
                        // Rows from both elements get the base language ID, so in XML mode the
                        // plus-1000 lookup in GetLocalText finds none of them, and the base lookup
                        // may match two rows for one StrID.
                        dr["LANGID"] = Convert.ToInt32(langID);
                        dr["LOCALTEXT"] = element.Attribute("LOCALTEXT").Value;
                        dt.Rows.Add(dr);
                    }
                }
                else
                {
                    // The missing-file message is routed through GetLocalText, as in
                    // GetDesignLocalString, and an empty table is returned.
                    LWErrorHandler.LogErrorToFile(GetLocalText(0, "LWI18NRES.XML file not exixts"), Error.SECURITY_LEVEL.MediumPriority.ToString(),
                             Error.LOG_TYPE.Warning.ToString(), "LWPlatformService", Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWSessionManagement.cs", "GetLocalStringsFromLangID");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings; rows added before the failure stay in the
                // returned table.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LowPriority.ToString(), Error.LOG_TYPE.Warning.ToString());
            }
            return dt;
        }

        private static void LogError(Exception ex, string security_Level, string log_Type, string className, string methodName)
        {

            string AssemblyVer = "";
            // The assembly FullName follows the form "Name, Version=a.b.c.d, Culture=...,
            // PublicKeyToken=...", and the version is cut out of it.
            string strVersion = Assembly.GetExecutingAssembly().FullName;
            int indexStart = 0;
            int indexLength = 0;
            try
            {


                indexStart = strVersion.IndexOf("Version");
                // Keeps everything after "Version=", so the string now starts with the version
                // number.
                strVersion = strVersion.Substring(indexStart + "Version=".Length, strVersion.Length - indexStart - "Version=".Length);
                // The comma after the version marks its end. If no comma is found, Substring
                // throws and the catch takes over.
                indexLength = strVersion.IndexOf(",");
                AssemblyVer = strVersion.Substring(0, indexLength);

                // Logs the exception message to the database with the product name, the fixed
                // module name "LWI18N", the extracted version, the class name and the method text.
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.MediumPriority.ToString(),
                  Error.LOG_TYPE.Warning.ToString(), System.Windows.Forms.Application.ProductName, "LWI18N", AssemblyVer, className,
                  methodName);

            }
            catch (Exception ex1)
            {
                // If the version extraction or the first log call throws, that secondary exception
                // is what gets logged.
                LWErrorHandler.LogErrorToDB(ex1, Error.SECURITY_LEVEL.MediumPriority.ToString(),
                  Error.LOG_TYPE.Warning.ToString());
            }

        }

        #endregion
    }
}
