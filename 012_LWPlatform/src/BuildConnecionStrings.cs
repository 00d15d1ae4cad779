/*
 * Builds the table of named connection strings the platform opens its databases with. Two fixed
 * OLE DB entries point at the Jet files given by AppSpec's system-config and I18N paths. Each row
 * of the LWREGISTRY table then adds one entry, read through the session proxy's SYSCONFIGCS
 * connection string. Each entry's DBIdentification gets its credentials filled in and its keys
 * rewritten into OLE DB form, with extra rewriting for Access and Oracle. Credential decryption is
 * delegated to LWAuthenticateUtility through UserInfo events.
 */
using System;
using System.Linq;
using System.Data;
using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    class BuildConnecionStrings
    {
        /// <summary>
        /// Returns a three-column table (name, connectionString, providerName) in which every row
        /// uses System.Data.OleDb. If LWREGISTRY has no rows, only the two fixed entries are
        /// returned.
        /// </summary>
        internal DataTable GetConnectionStrings()
        {
            string sConnString = "";
            string dataPath = "";
            DataSet objDataSet = new DataSet();
            DataTable dt = new DataTable();
            DataTable OdbcDatabases = new DataTable();
            try
            {
                UserInfo usrInfo = new UserInfo();
                // Both handlers are attached before DBUserName and DBPassword are assigned in the
                // loop, and both forward to the same LWAuthenticateUtility.Decryption call.
                usrInfo.DecryptUserName += new EventHandler<DecryptEventArgs>(usrInfo_DecryptUserName);
                usrInfo.DecryptPassword += new EventHandler<DecryptEventArgs>(usrInfo_DecryptPassword);
                dt.Columns.Add("name");
                dt.Columns.Add("connectionString");
                dt.Columns.Add("providerName");
                // Use Sys Confg database but not through LWSERVICE...
                string sFilePath = AppSpec.SYSCFGFilePath;
                string strConnection = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sFilePath;

                // These two fixed rows are added before the registry query, so they are in the
                // table even when that query fails.
                DataRow dtrow = dt.NewRow();
                dtrow["name"] = "SYSCONFIGCS";
                dtrow["connectionString"] = strConnection;
                dtrow["providerName"] = "System.Data.OleDb";
                dt.Rows.Add(dtrow);

                sFilePath = "";
                sFilePath = AppSpec.I18NFilePath;

                strConnection = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sFilePath;

                dtrow = dt.NewRow();
                dtrow["name"] = "LWI18NRES";
                dtrow["connectionString"] = strConnection;
                dtrow["providerName"] = "System.Data.OleDb";
                dt.Rows.Add(dtrow);
                dtrow = null;

                string strSQL = "SELECT * FROM LWREGISTRY";

                // The registry is read with the SYSCONFIGCS string supplied by the session proxy,
                // not with the strConnection built above.
                objDataSet = LogonInfo
                                            .CreateDatabase(LogonInfo.TheSessionProxy.GetConnectionString("SYSCONFIGCS"))
                                            .ExecuteDataSet(CommandType.Text, strSQL);

                foreach (DataRow dRow in objDataSet.Tables[0].Rows)
                {
                    string sDBType = dRow["DBType"].ToString();
                    usrInfo.DBUserName = dRow["DBUserName"].ToString();
                    usrInfo.DBPassword = dRow["DBUserPwd"].ToString();

                    dataPath = dRow["DataPath"].ToString();
                    sConnString = dRow["DBIdentification"].ToString();
                    if (sDBType == "Access")
                    {
                        // The data path is used as stored, and a single separator is
                        // placed before the file name from DBIdentification.
                        sConnString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dataPath + "\\" + sConnString;

                    }
                    // Placeholders are filled before the Oracle block renames UID and PWD; done
                    // the other way round, "%UID%" would become "%User Id%" and never match.
                    sConnString = sConnString.Replace("%UID%", usrInfo.DBUserName);
                    sConnString = sConnString.Replace("%PWD%", usrInfo.DBPassword);
                    // These replacements are case-sensitive. The DRIVER to Provider rename lets
                    // the Oracle block below find "Provider=".
                    sConnString = sConnString.Replace("DRIVER", "Provider");
                    sConnString = sConnString.Replace("SQL Server", "SQLOLEDB");

                    // Example: "DRIVER={Microsoft ODBC for
                    // Oracle};SERVER=ora1;UID=%UID%;PWD=%PWD%" becomes "Provider={Microsoft ODBC
                    // for Oracle};Data Source=ora1;User Id=u;Password=p". Its provider text
                    // contains "MICROSOFT", so it is then swapped for MSDAORA.
                    if (sDBType.ToUpper() == "ORACLE")
		        	{
                        sConnString = sConnString.Replace("UID", "User Id");
                        sConnString = sConnString.Replace("PWD", "Password");
                        sConnString = sConnString.Replace("SERVER", "Data Source");
                        int ival = sConnString.IndexOf("Provider=");
                        if (ival >= 0)
                        {
                            string sProvider = "";
                            // The provider value ends at the next semicolon, or at the end of
                            // the string when it is the last key.
                            string sProvidersubstr = sConnString.Substring(ival + "Provider=".Length, sConnString.Length - (ival + "Provider=".Length));
                            int isemicol = sProvidersubstr.IndexOf(";");
                            sProvider = (isemicol < 0 ? sProvidersubstr : sProvidersubstr.Substring(0, isemicol)).Trim();
                            if (sProvider.ToUpper().Contains("MICROSOFT"))
                            {
                                // Replace swaps every occurrence of the provider text in the
                                // string, not just the one after "Provider=".
                                sConnString = sConnString.Replace(sProvider, "MSDAORA");
                            }
                            else
                            {
                                sConnString = sConnString.Replace(sProvider, "OraOLEDB.Oracle");
                            }
                        }
                    }
                    // Each registry row's DatabaseName becomes the entry name, and only this OLE
                    // DB provider name is written.
                    dtrow = dt.NewRow();
                    dtrow["name"] = dRow["DatabaseName"].ToString();
                    dtrow["connectionString"] = sConnString;
                    dtrow["providerName"] = "System.Data.OleDb";
                    dt.Rows.Add(dtrow);
                }
                usrInfo = null;               
                GC.Collect();
                return dt;
            }
            catch (FaultException<PRILETOR.LWServiceDataContracts.LWError> faultEx)
            {
                // A typed fault is logged only when it carries detail. After this and the next
                // three handlers, control falls through to the final return.
                PRILETOR.LWServiceDataContracts.LWError myLWError = faultEx.Detail;
                if (myLWError != null)
                {
                    LWErrorHandler.LogErrorToDB(myLWError.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString(), myLWError.ApplicationName, myLWError.AssemblyName, myLWError.AssemblyVersion, myLWError.ClassName, myLWError.MethodName);
                }
            }
            catch (FaultException ex)//specific to WCF
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());

            }
            catch (CommunicationObjectFaultedException comFaultEx)
            {
                LWErrorHandler.LogErrorToDB(comFaultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());

            }
            catch (CommunicationException comEx)
            {
                LWErrorHandler.LogErrorToDB(comEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
            catch (Exception ex)
            {
                // Only this handler returns the table. The value is taken before the finally block
                // runs, so the caller receives whatever rows were added before the failure.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
                return dt;
            }
            finally
            {

               // Clearing the local does not change a value that a return statement has already
               // taken.
               dt = null;

                GC.Collect();
            }
            // Reached only after one of the first four handlers. By then the finally block has set
            // dt to null, so null is returned.
            return dt;
        }

        /// <summary>
        /// Both handlers pass the sender and arguments straight to
        /// LWAuthenticateUtility.Decryption.
        /// </summary>
        void usrInfo_DecryptUserName(object sender, DecryptEventArgs e)
        {
            LWAuthenticateUtility.Decryption(sender, e);
        }

        void usrInfo_DecryptPassword(object sender, DecryptEventArgs e)
        {
            LWAuthenticateUtility.Decryption(sender, e);
        }
    }
}
