/*
 * Connects application code to sample workflow and state management, and reads the StateMaster and
 * FileObjMgmt tables. Instance methods that act on samples share one lazily built CalroTecWrapper,
 * so all of them reuse the same workflow connection. They catch errors, log them to file and
 * return false or null, so callers must treat those values as "failed or errored". The context
 * menu code reads the static connection that the constructor stores. The static helpers use the
 * Database they are given and let database errors propagate.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LWPlatform;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Windows.Forms;
using LWStateManagement;
using System.Linq;

namespace JalvoNix
{
    public class BusinessStateMgmt
    {
        #region "Public Member Variables"

        public static bool StateManagementOn = false;
        #endregion

        #region "Private Member Variables"
        /// <summary>
        /// This field is static, so every instance shares the connection most recently passed to
        /// any constructor. GetStateContextMenu reads it, while the static methods below use their
        /// own parameter of the same name instead.
        /// </summary>
        private static Database theConnection;
        /// <summary>
        /// Starts null and is built on first use by SetSampleWorkflowWrapper, then reused by every
        /// later workflow call on this instance.
        /// </summary>
        CalroTecWrapper workflowWrapper = null;
        
        #endregion

        #region "Constructor"
        /// <summary>
        /// Can not create a default constructor.Since the BusinesStateMgmt.StateManagetOn is a public static and it is being accessed in other places
        /// </summary>
        public BusinessStateMgmt(Database theConn)
        {
            // Assigning the shared static field means creating a second instance with another
            // connection also changes the connection the first instance's GetStateContextMenu
            // uses.
            theConnection = theConn;
        }
        #endregion

        #region "Event Handler"
        /// <summary>
        /// GetStateContextMenu attaches the delegate this event holds at that moment to each menu
        /// item, so handlers subscribed after the menu is built are not called by that menu.
        /// </summary>
        public event EventHandler MenuItemClick;
        #endregion

        #region "Work Flow Engine Applicaton Layer Methods"

        /// <summary>
        /// LogonInfo values are captured only when the wrapper is first created. A change of user
        /// or connection afterwards is not seen by this instance.
        /// </summary>
        private void SetSampleWorkflowWrapper()
        {
            if (workflowWrapper == null)
            {
                workflowWrapper = new CalroTecWrapper(new SampleWorkflowArgs(LogonInfo.ConnectionString, LogonInfo.DatabaseType, LogonInfo.UserID,
                                                                            LogonInfo.HSec, LogonInfo.CurrentChecksumVersionNumber));
            }
        }

        /// <summary>
        /// A false result covers both a transition the workflow declined and an exception that was
        /// logged here.
        /// </summary>
        public bool PerformSampleAutomaticTransition(string sampNo)
        {
            try
            {
                // The workflow identifies the sample through the "SAMPNO" key. Every sample method
                // in this class builds the same one-entry dictionary.
                Dictionary<string, object> workflowArgs = new Dictionary<string, object>()
                {
                    {"SAMPNO", sampNo}
                };
                SetSampleWorkflowWrapper();
                return workflowWrapper.PerformAutomaticTransition(workflowArgs);
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return false;
            }
        }

        public string[] GetSamplePreValidationStates()
        {
            try
            {
                SetSampleWorkflowWrapper();
                // The wrapper's result is copied to an array. On any exception this returns null
                // rather than an empty array, so callers must check for null.
                return workflowWrapper.GetSamplePreValidationStates().ToArray();
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return null;
            }
        }

        public Dictionary<string, string> GetPersistedStatesWithDescription()
        {
            try
            {
                SetSampleWorkflowWrapper();
                return workflowWrapper.GetPersistedStatesWithDescription();
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return null;
            }
        }

        public string[] GetSampleAnalysisPendingStates()
        {
            try
            {
                SetSampleWorkflowWrapper();
                return workflowWrapper.GetSampleAnalysisPendingStates().ToArray();
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return null;
            }
        }

        public string[] GetSamplePostValidationStates()
        {
            try
            {
                SetSampleWorkflowWrapper();
                return workflowWrapper.GetSamplePostValidationStates().ToArray();
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return null;
            }
        }

        public Dictionary<string, string> GetSamplePostValidationStatesWithDescription()
        {
            try
            {
                SetSampleWorkflowWrapper();
                return workflowWrapper.GetSamplePostValidationStatesWithDescription();
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return null;
            }
        }

        public bool PerformSampleManualTransitionOnEndState(string sampNo, string strEndState)
        {
            try
            {
                Dictionary<string, object> workflowArgs = new Dictionary<string, object>()
                {
                    {"SAMPNO", sampNo}
                };
                SetSampleWorkflowWrapper();
                return workflowWrapper.PerformManualTransition(workflowArgs, strEndState);
            }
            catch (Exception exe)
            {
                LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return false;
            }
        }

        public List<string> PerformSampleListManualTransitionOnEndState(List<string> sampNoList, string strEndState)
        {
            List<string> successList = new List<string>();
            // This is a lazy LINQ query, so it is evaluated twice: once by Count() and once by the
            // foreach. Blank and whitespace-only entries are skipped, but the entries that pass
            // are sent untrimmed.
            var validNoList = sampNoList.Where(s => !string.IsNullOrEmpty(s.Trim()));
            if(validNoList.Count() == 0)
            {
                // For an empty input, or input that is all blanks, the method returns before the
                // workflow wrapper is ever created.
                return successList;
            }
            SetSampleWorkflowWrapper();

            foreach (var sampNo in validNoList)
            {
                // Each sample is tried on its own, so one failure is logged and the loop
                // continues. For example, with ["A1", " ", "B2"] where B2 fails, the result is
                // ["A1"], in input order.
                try
                {
                    Dictionary<string, object> workflowArgs = new Dictionary<string, object>()
                    {
                        {"SAMPNO", sampNo}
                    };

                    if(workflowWrapper.PerformManualTransition(workflowArgs, strEndState))
                    {
                        successList.Add(sampNo);
                    }
                }
                catch (Exception exe)
                {
                    LWErrorHandler.LogErrorToFile(exe, Error.SECURITY_LEVEL.FACILITY.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                }
            }
            return successList;
        }
        #endregion

        #region "Other Methods"
        /// <summary>
        /// Get the Conetxt Menu for the Current
        /// </summary>
        /// <param name="theLWObject">The object whose action codes build the menu</param>
        /// <returns>The state context menu</returns>
        public ContextMenu GetStateContextMenu(LWObjects theLWObject)
        {
            ContextMenu theContextMenu = new ContextMenu();

            // When the state-management flag is off, the caller gets an empty menu instead of
            // null.
            if (SysMgrSettings.IsSateMgmtFlagOn(theConnection))
            {
                LWState theLWState = new LWState(theLWObject);

                List<LWActionCode> theActionCodeList = theLWState.GetActionCodes();
                List<LWActionCode> theAllActionCodeList = theLWState.GetAllActionCodes();

                // One item is added per action code in the full list. The menu starts empty, so
                // MenuItems[i] is always the item just added for theAllActionCodeList[i].
                for (int i = 0; i < theAllActionCodeList.Count; i++)
                {

                    theContextMenu.MenuItems.Add(theAllActionCodeList[i].ActionLabel, MenuItemClick);
                    // The Tag carries the action code so the click handler can tell which action
                    // was chosen, since the text shown is only the label.
                    theContextMenu.MenuItems[i].Tag = theAllActionCodeList[i].ActionCode;
                    theContextMenu.MenuItems[i].Enabled = false;

                    // Items are matched by ActionLabel, not ActionCode. The first available code
                    // with the same label decides the enabled state, and any later duplicates are
                    // ignored. An item with no match stays disabled.
                    for (int j = 0; j < theActionCodeList.Count; j++)
                    {
                        if (theActionCodeList[j].ActionLabel == theAllActionCodeList[i].ActionLabel)
                        {
                            if (theActionCodeList[j].IsPrivAvailable == true)
                            {
                                theContextMenu.MenuItems[i].Enabled = true;
                                break;
                            }
                            else
                            {
                                theContextMenu.MenuItems[i].Enabled = false;
                                break;
                            }
                        }
                    }
                }
            }
            return theContextMenu;
        }

        public static bool DoManualTransitionToDefaultState(LWObjects LWObject, Database theConnection)
        {
            // Both branches run the same delete, so the outcome does not depend on the flag. The
            // method returns true whenever the delete does not throw.
            if (SysMgrSettings.IsSateMgmtFlagOn(theConnection))
            {
                DbCommand theCommand = theConnection.GetSqlStringCommand("DELETE FROM FileObjMgmt WHERE ObjectDesc = " + theConnection.BuildParameterName("ObjectDesc"));
                // The object must expose an "ObjectDesc" entry in getUniqueKeyValuePair, and every
                // FileObjMgmt row with that description is removed.
                theConnection.AddInParameter(theCommand, "ObjectDesc", DbType.String, LWObject.getUniqueKeyValuePair["ObjectDesc"].ToString());
                theConnection.ExecuteNonQuery(theCommand);
            }
            else
            {
                DbCommand theCommand = theConnection.GetSqlStringCommand("DELETE FROM FileObjMgmt WHERE ObjectDesc = " + theConnection.BuildParameterName("ObjectDesc"));
                theConnection.AddInParameter(theCommand, "ObjectDesc", DbType.String, LWObject.getUniqueKeyValuePair["ObjectDesc"].ToString());
                theConnection.ExecuteNonQuery(theCommand);
            }
            return true;
        }

        public static string GetActiveState(LWObjects LWObject)
        {
            // The argument is not read. Every object is reported as "ACTIVE".
            return "ACTIVE";
        }

        public static string GetDefaultState(LWObjects theLWObjects)
        {
            return "ACTIVE";
        }


        #region "New Methods to handle Default State Behaviour after the ShadowDBLession"
        /// <summary>
        /// Gets the default state for the specified Object
        /// </summary>
        /// <param name="strObjectType">The object type</param>
        /// <param name="theConnection">The database connection</param>
        /// <returns>The default state name, or "NULL" if none is defined</returns>
        public static string GetDefaultObjectState(string strObjectType, Database theConnection)
        {
            // The literal string "NULL", not a null reference, is returned when no StateMaster row
            // has STATETYPE 'NULL' for this type. Callers compare against that text.
            string strDefaultState = "NULL";
            string strWhereClause = string.Empty;
            try
            {
                // Despite its name, strWhereClause holds the whole SELECT, and the catch block
                // below records that text. The object type is upper-cased with the invariant
                // culture before binding, so stored OBJECTTYPE values must be upper case to match.
                strWhereClause = "SELECT STATENAME FROM STATEMASTER WHERE OBJECTTYPE = " + theConnection.BuildParameterName("ObjectType") + " AND STATETYPE ='NULL'";
                DbCommand theCommand = theConnection.GetSqlStringCommand(strWhereClause);
                theConnection.AddInParameter(theCommand, "ObjectType", DbType.String, strObjectType.ToUpperInvariant());
                using (DataSet ds = theConnection.ExecuteDataSet(theCommand))
                {
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // Only the first column of the first returned row is used. If several
                        // default states exist, which one is returned depends on the row order the
                        // database gives.
                        strDefaultState = ds.Tables[0].Rows[0][0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception handling    
                if (!ex.Data.Contains("LASTSQL"))
                {
                    // The SQL text is attached to the exception only when no non-null LASTSQL
                    // entry is already present, so an inner layer's recorded SQL is kept.
                    ex.Data.Add("LASTSQL", CommonFunctions.GetCommandString(strWhereClause));
                }
                else if (ex.Data["LASTSQL"] == null)
                {
                    ex.Data["LASTSQL"] = CommonFunctions.GetCommandString(strWhereClause);
                }
                throw ex;
            }
            return strDefaultState;
        }
        #endregion

        #region "Methods for State Management Version 2"

        public static bool DoManualTransition(LWState theLWState, string actionCode, List<ExpandoObject> details = null)
        {
            // Both overloads hand the work to the state object. The optional details go along with
            // the transition, and the result comes from that call.
            return theLWState.PerformManualTransitionByActionCode(actionCode, details);
        }

        public static bool DoManualTransition(LWStates StateObjList, string actionCode, Dictionary<LWState, List<ExpandoObject>> details = null)
        {
            return StateObjList.PerformManualTransitionByActionCode(actionCode, details);
        }


        /// <summary>
        /// Builds a SQL filter fragment for callers to append to their own WHERE clause. It returns
        /// an empty string when the flag is off or no active states exist, so callers must handle
        /// that case.
        /// </summary>
        public static string GetActiveStateQuery(string strObjectType, Database theConnection)
        {
            string strQuery = string.Empty;
            string strActiveStateFilter = string.Empty;

            //Get ACtive state qury from state Mamgt
            strQuery = "SELECT StateName FROM StateMaster WHERE ObjectType = {0} AND Active = -1";

            if (SysMgrSettings.IsSateMgmtFlagOn(theConnection) == true)
            {
                DbCommand theCommand = theConnection.GetSqlStringCommand(string.Format(strQuery, theConnection.BuildParameterName("ObjectType")));
                theConnection.AddInParameter(theCommand, "ObjectType", DbType.String, strObjectType);
                using (DataSet dsState = theConnection.ExecuteDataSet(theCommand))
                {
                    if (dsState != null)
                    {
                        for (int i = 0; i < dsState.Tables[0].Rows.Count; i++)
                        {
                            // Each trimmed name is quoted and followed by a comma. On the last row
                            // the trailing comma is cut and the list is wrapped. For example, rows
                            // "OPEN " and "HOLD" give "'OPEN','HOLD'," and then " CURRENT_STATE IN
                            // ( 'OPEN','HOLD' )".
                            strActiveStateFilter = strActiveStateFilter + "'" + dsState.Tables[0].Rows[i]["StateName"].ToString().Trim() + "',";
                            if (i == dsState.Tables[0].Rows.Count - 1)
                            {
                                strActiveStateFilter = strActiveStateFilter.Substring(0, strActiveStateFilter.Length - 1);
                                strActiveStateFilter = " CURRENT_STATE IN ( " + strActiveStateFilter + " )";
                            }
                        }
                    }
                }
            }

            return strActiveStateFilter;
        }

        #endregion

        #endregion
    }

}
