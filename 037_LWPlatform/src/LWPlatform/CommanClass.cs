/*
 * Wraps an Enterprise Library Database object to read and write state-transition diagrams: state
 * positions (State_Location), transition label positions (Transition_Location) and transition
 * rules (StateTransitions). Each method catches exceptions and logs them to file instead of
 * throwing, so callers mostly see defaults such as an empty DataSet or false. SaveIntoDatabase and
 * GetInformation also read static values from CommanPropertyClass (ObjectName and
 * TempDeleteDataTable), which must be set before they are called. SaveIntoDatabase is the only
 * method that groups its statements in one transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
  
    class CommanClass
    {
        /// <summary>
        /// Created once in the constructor and shared by every method; if creation fails the field
        /// stays null and the failure is only logged, so later calls raise exceptions inside the
        /// methods below.
        /// </summary>
        Database db;
        public CommanClass()
        {
            try
            {
                db = LogonInfo.CreateDatabase();
            }
            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
        }
        /// <summary>
        /// To get LWObject from the database
        /// </summary>
        internal DataSet GetLwObjects(string strSQL)
        {
            // Starts empty so that a failed query returns a DataSet with no tables rather than
            // null.
            DataSet oDataSet=new DataSet();
            try
            {
               
                oDataSet = db.ExecuteDataSet(CommandType.Text, strSQL);
            }

            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
            return oDataSet;
        }
        /// <summary>
        /// to check the transition present or not
        /// </summary>
        internal bool IsTansition(string strSQL)
        {
            bool blnTransition = false;
            try
            {
                DataSet otransset = new DataSet();
                using (otransset = db.ExecuteDataSet(CommandType.Text, strSQL))
                {
                    // Reads the first cell of the first table as text; any value other than "0"
                    // counts, so a count query returning 2 gives true. An empty result throws, is
                    // logged, and leaves false.
                    if (otransset.Tables[0].Rows[0].ItemArray[0].ToString() != "0")
                    {
                        blnTransition = true;
                    }
                }
            }
            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
            return blnTransition;
        }
        /// <summary>
        /// To get transition from the database
        /// </summary>
        internal DataTable GetTransitions(string strSQL)
        {
            DataSet oDataSet = new DataSet();
            try
            {

                oDataSet = db.ExecuteDataSet(CommandType.Text, strSQL);
            }

            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
            return oDataSet.Tables[0];
        }
        /// <summary>
        /// To save into Database. Returns false when the save failed and was rolled back.
        /// </summary>
        internal bool SaveIntoDatabase(DataTable dTable)
        {
            // Declared outside the try so the catch can roll back and the finally can close.
            DbConnection oConnection = null;
            DbTransaction oTransaction = null;
            try
            {
                oConnection = db.CreateConnection();
                oConnection.Open();
                oTransaction = oConnection.BeginTransaction();
                // The object name comes from column 9 of the first row; an empty table throws
                // here, which rolls back and returns false. Quotes are doubled, so A'B becomes
                // A''B. All layout rows for the object are removed and then rebuilt from dTable.
                string sSql = "Delete  from State_Location where Object_Name='" + dTable.Rows[0].ItemArray[9].ToString().Trim().Replace("'", "''") + "' ";
                db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);
                sSql = "Delete  from Transition_Location where Object_Name='" + dTable.Rows[0].ItemArray[9].ToString().Trim().Replace("'", "''") + "' ";
                db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);

                DataTable dtDeleteDataTable = new DataTable();
                // Each row gives a start state in column 0 and an end state in column 1; these are
                // matched against the static ObjectName rather than column 9 of dTable.
                dtDeleteDataTable = CommanPropertyClass.TempDeleteDataTable;

                if (dtDeleteDataTable != null)
                {
                    foreach (DataRow dr in dtDeleteDataTable.Rows)
                    {
                        sSql = "Delete from StateTransitions where ObjectType='" + CommanPropertyClass.ObjectName.Trim().Replace("'", "''") +
                                            "' AND StartState='" + dr[0].ToString().Trim().Replace("'", "''") +
                                            "' AND EndState='" + dr[1].ToString().Trim().Replace("'", "''") +
                                            "'";
                        db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);
                    }
                }

                DataSet dset = new DataSet();
                {
                    // Column layout: 0 start state, 1-2 its X/Y, 3 end state, 4-5 its X/Y, 6
                    // transition label, 7-8 label X/Y, 9 object name. The count queries run on the
                    // same transaction, so they see rows inserted earlier in this loop.
                    foreach (DataRow dr in dTable.Rows)
                    {
                        string sObjectName = dr[9].ToString().Trim().Replace("'", "''");
                        string sStartState = dr[0].ToString().Trim().Replace("'", "''");
                        string sEndState = dr[3].ToString().Trim().Replace("'", "''");

                        sSql = "Select Count(State) from State_Location where State='" + sStartState + "' AND Object_Name='" + sObjectName + "' ";
                        using (dset = db.ExecuteDataSet(oTransaction, CommandType.Text, sSql))
                        {
                            // A state shared by several rows keeps the coordinates of the first
                            // row that mentions it. For rows A->B then B->C, B is stored from row
                            // one's columns 4-5 and row two's columns 1-2 are ignored.
                            if (dset.Tables[0].Rows[0].ItemArray[0].ToString() == "0")
                            {
                                // Int32.Parse throws on a non-integer coordinate, which aborts the
                                // rest of the save and rolls back the deletes.
                                sSql = "Insert into State_Location(Object_Name,State,XLocation,YLocation) values ('" + sObjectName + "','" + sStartState + "'," + Int32.Parse(dr[1].ToString()) + "," + Int32.Parse(dr[2].ToString()) + ")";
                                db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);
                            }

                        }

                        sSql = "Select Count(State) from State_Location where State='" + sEndState + "' AND Object_Name='" + sObjectName + "' ";
                        using (dset = db.ExecuteDataSet(oTransaction, CommandType.Text, sSql))
                        {
                            if (dset.Tables[0].Rows[0].ItemArray[0].ToString() == "0")
                            {
                                sSql = "Insert into State_Location(Object_Name,State,XLocation,YLocation) values ('" + sObjectName + "','" + sEndState + "'," + Int32.Parse(dr[4].ToString()) + "," + Int32.Parse(dr[5].ToString()) + ")";
                                db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);
                            }
                        }

                        sSql = "Select Count(StartState) from StateTransitions where StartState='" + sStartState + "' AND EndState='" + sEndState + "' AND ObjectType='" + sObjectName + "' ";
                        using (dset = db.ExecuteDataSet(oTransaction, CommandType.Text, sSql))
                        {
                            if (dset.Tables[0].Rows[0].ItemArray[0].ToString() == "0")
                            {
                                // Only missing transitions are inserted, with TransMode 'M' and
                                // AutoPriority 0; existing StateTransitions rows that are not in
                                // the delete table keep their settings.
                                sSql = "Insert into StateTransitions(ObjectType,StartState,EndState,TransMode,AutoPriority) values ('" + sObjectName + "','" + sStartState + "','" + sEndState + "','M',0)";
                                db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);
                            }

                        }

                        sSql = "Select Count(*) from Transition_Location where StartState='" + sStartState + "' AND EndState='" + sEndState + "' AND Object_Name='" + sObjectName + "' ";
                        using (dset = db.ExecuteDataSet(oTransaction, CommandType.Text, sSql))
                        {
                            if (dset.Tables[0].Rows[0].ItemArray[0].ToString() == "0")
                            {
                                sSql = "Insert into Transition_Location(Object_Name,StartState,EndState,Transition,XLocation,YLocation) values ('" + sObjectName + "','" + sStartState + "','" + sEndState + "','" + dr[6].ToString().Trim().Replace("'", "''") + "'," + Int32.Parse(dr[7].ToString()) + "," + Int32.Parse(dr[8].ToString()) + ")";
                                db.ExecuteNonQuery(oTransaction, CommandType.Text, sSql);
                            }
                        }
                    }
                }
                // Commit happens only after every statement succeeds, so any exception before this
                // leaves none of the deletes or inserts applied.
                oTransaction.Commit();
            }
            catch (Exception oException)
            {
                // Null when the failure happened before BeginTransaction, for example while
                // opening the connection.
                if (oTransaction != null)
                {
                    oTransaction.Rollback();
                }
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
                // The exception is not rethrown; false is the caller's only sign of failure.
                return false;
            }
            finally
            {
                if (oConnection != null)
                {
                    // Runs after both commit and rollback, so the connection is closed on either
                    // outcome.
                    oConnection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// To get Information from the Transition location
        /// </summary>
        internal DataSet GetInformation(string Tranisition,out bool blnTransLocPresent)
        {
            DataSet oDataSet = new DataSet();
            blnTransLocPresent = false;
            try
            {
                string sSql = "Select Object_Name,StartState,EndState,Transition " +
                               "from Transition_Location where Object_Name = '" + CommanPropertyClass.ObjectName.Trim().Replace("'","''") +
                                    "' AND Transition='" + Tranisition.Trim().Replace("'", "''") + "'";

                oDataSet = db.ExecuteDataSet(CommandType.Text, sSql);

                // Two-step lookup: find the transition label's row for the current object, then
                // use its start and end states to fetch the rule row.
                if (oDataSet != null && oDataSet.Tables[0].Rows.Count > 0)
                {
                    blnTransLocPresent = true;
                    sSql = "Select * from StateTransitions "
                            + "where ObjectType ='" + CommanPropertyClass.ObjectName.Trim().Replace("'", "''") + "' "
                            + "AND StartState='" + oDataSet.Tables[0].Rows[0].ItemArray[1].ToString().Trim().Replace("'", "''") + "' "
                            + "AND EndState='" + oDataSet.Tables[0].Rows[0].ItemArray[2].ToString().Trim().Replace("'", "''") + "'";
                    // Replaces the result. With a match, the caller gets StateTransitions rows for
                    // the first matched row's start and end states. Without one, the caller gets
                    // the empty Transition_Location result, and the out flag shows which shape was
                    // returned.
                    oDataSet = db.ExecuteDataSet(CommandType.Text, sSql);
                }
                
            }
            catch (Exception oException)
            {
                blnTransLocPresent = true;
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
            return oDataSet;
        }
        /// <summary>
        /// To Update in the database
        /// </summary>
        internal void UpdateDB(DataTable dtable)
        {
            try
            {
                // Unlike the other methods, values are bound as parameters; BuildParameterName
                // adds the provider's parameter prefix to each name.
                string sSql = "Update StateTransitions Set " +
                                "TransMode = " + db.BuildParameterName("TransMode") + " , " +
                                "AutoPriority = " + db.BuildParameterName("AutoPriority") + " , " +
                                "AutoRules = " + db.BuildParameterName("AutoRules") + " , " +
                                "ManualPrivs = " + db.BuildParameterName("ManualPrivs") + ", " +
                                "ManualESignDialog = " + db.BuildParameterName("ManualESignDialog") + ", " +
                                "NotifyType = " + db.BuildParameterName("NotifyType") + ", " +
                                "NotifyTarget = " + db.BuildParameterName("NotifyTarget") + " " +
                                "WHERE ObjectType = " + db.BuildParameterName("ObjectType") + " AND " +
                                "StartState = " + db.BuildParameterName("StartState") + " AND " +
                                "EndState = " + db.BuildParameterName("EndState");

                using (DbCommand oCommand = db.GetSqlStringCommand(sSql))
                {
                    // Only the first row is used. Columns 0-2 identify the transition (object,
                    // start, end) and columns 3-9 hold the new settings.
                    object[] oItems = dtable.Rows[0].ItemArray;
                    db.AddInParameter(oCommand, "TransMode", DbType.String, oItems[3].ToString());
                    // Column 4 is parsed to an integer; a non-integer value throws before the
                    // command runs, so no update is made and the error is only logged.
                    db.AddInParameter(oCommand, "AutoPriority", DbType.Int32, Int32.Parse(oItems[4].ToString()));
                    db.AddInParameter(oCommand, "AutoRules", DbType.String, oItems[5].ToString());
                    db.AddInParameter(oCommand, "ManualPrivs", DbType.String, oItems[6].ToString());
                    db.AddInParameter(oCommand, "ManualESignDialog", DbType.String, oItems[7].ToString());
                    db.AddInParameter(oCommand, "NotifyType", DbType.String, oItems[8].ToString());
                    db.AddInParameter(oCommand, "NotifyTarget", DbType.String, oItems[9].ToString());
                    db.AddInParameter(oCommand, "ObjectType", DbType.String, oItems[0].ToString());
                    db.AddInParameter(oCommand, "StartState", DbType.String, oItems[1].ToString());
                    db.AddInParameter(oCommand, "EndState", DbType.String, oItems[2].ToString());

                    db.ExecuteNonQuery(oCommand);
                }

            }
            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
            
        }
        /// <summary>
        /// To Insert a new Tranisition in the database
        /// </summary>
        internal void InsertNewTranisitionInDB(string strSQL)
        { 
            try
            {
                // Runs the caller-built SQL as given, outside any transaction; failures are logged
                // and not reported back to the caller.
                db.ExecuteNonQuery(CommandType.Text, strSQL);

            }
            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
        }





        internal void UpdateInDB(string strSQL)
        {
            try
            {
                // Same behaviour as InsertNewTranisitionInDB: the SQL runs as given and failures
                // are only logged.
                db.ExecuteNonQuery(CommandType.Text, strSQL);

            }
            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.L.ToString(),Error.LOG_TYPE.F.ToString());  
            }
        }
    }
}
