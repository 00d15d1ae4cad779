/*
 * SpecialInfo queues SQL statement strings and replays them for one ACODE against a Database set
 * through TheConnection. ExecuteAllStatements runs inside the caller's transaction. It first
 * deletes the SIADEFLT rows for the upper-cased code, then runs each queued statement in the order
 * it was added. ClearAllStatements empties the queue so the instance can be reused.
 * DeleteAllStatements is a static delete that runs without a transaction and attaches its SQL to a
 * failing exception under LASTSQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace JalvoNix.App_Forms
{

    #region SpecialInfo Class

    internal class SpecialInfo
    {
        /// <summary>
        /// Statements run in insertion order, and duplicates are kept, so a duplicate runs twice.
        /// </summary>
        private List<string> insertStatements;
        /// <summary>
        /// Null until TheConnection is set; while it is null, ExecuteAllStatements runs nothing yet
        /// still returns true.
        /// </summary>
        private Database theConnection;
        public string NextStatement
        {
            set
            {
                // A whole statement is queued unchanged, as AddStatement does; its literals are
                // escaped when it is built.
                insertStatements.Add(value);
            }
        }

        public Database TheConnection
        {
            set
            {
                theConnection = value;
            }
        }
        public SpecialInfo()
        {
            insertStatements = new List<string>();
        }
        public void AddStatement(string stmt)
        {
            insertStatements.Add(stmt);
        }
        /// <summary>
        /// The delete and every insert run in the caller's transaction, so its commit or rollback
        /// covers them all.
        /// </summary>
        public bool ExecuteAllStatements(DbTransaction theTrans, string acode)
        {
            try
            {
                if (theConnection != null)
                {
                    // First delete existing entries.
                    string commandString = "DELETE FROM SIADEFLT WHERE ACODE = '" + CommonFunctions.FixSingleQuotes4SQL(acode.ToUpper()) + "'";
                    // The delete runs before the inserts so that the queued rows replace the
                    // stored rows for this code rather than adding to them.
                    theConnection.ExecuteNonQuery(theTrans, CommandType.Text, CommonFunctions.GetCommandString(commandString));
                    for (int i = 0; i < insertStatements.Count; ++i)
                    {
                        commandString = insertStatements[i].ToString(); ;
                        theConnection.ExecuteNonQuery(theTrans, CommandType.Text, CommonFunctions.GetCommandString(commandString));
                    }
                }
                // Any failure is rethrown, so true is the only value this method returns.
                return true;
            }
            catch
            {
                throw;
            }

        }
        /// <summary>
        /// ExecuteAllStatements does not empty the queue, so calling it again replays the same
        /// statements unless this is called first.
        /// </summary>
        public void ClearAllStatements()
        {
            insertStatements.Clear();
        }
        /// <summary>
        /// No transaction is passed, so the delete stands on its own; a null connection makes this
        /// a no-op.
        /// </summary>
        public static void DeleteAllStatements(string acode, Database theCon) {
            StringBuilder commandString = new StringBuilder();
            try {
                if (theCon != null) {
                    // delete entries.
                    commandString.Append("DELETE FROM SIADEFLT WHERE ACODE = '" + CommonFunctions.FixSingleQuotes4SQL(acode.ToUpper()) + "'");
                    theCon.ExecuteNonQuery(CommandType.Text,
                        CommonFunctions.GetCommandString(commandString.ToString()));
                }
            } catch (Exception e) {
                // The SQL is recorded only when LASTSQL is absent or null, so a value already set
                // by earlier code is kept.
                if (!e.Data.Contains("LASTSQL"))
                    e.Data.Add("LASTSQL", CommonFunctions.GetCommandString(commandString.ToString(),
                                                              LWPlatform.LogonInfo.DatabaseType));
                else {
                    if (e.Data["LASTSQL"] == null)
                        e.Data["LASTSQL"] = CommonFunctions.GetCommandString(commandString.ToString(),
                                                              LWPlatform.LogonInfo.DatabaseType);
                }
                throw e;
            }
        }


    }
    #endregion // SpecialInfo 
}
