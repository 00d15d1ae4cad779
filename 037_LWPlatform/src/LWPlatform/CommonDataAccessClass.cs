/*
 * Validates state-machine transitions for one object type, keeps an editable in-memory copy of
 * them, and looks up the states, action codes, privileges and notification types that the editing
 * screens use. The constructor copies the current values from CommanPropertyClass into instance
 * fields. Each validation method checks its rules in order and, on the first failure, usually
 * shows a message box and returns false. GetStateTransitionsTable must run first: it loads the
 * static table and adapter that SaveStateTransitions, the three-argument UpdateStateTransitions
 * and the static DeleteStateTransitions change in memory, and that saveStateTransitions later
 * writes back. The other methods run SQL directly, with single quotes doubled inside literals, and
 * most of them log exceptions and return false or an empty result.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

#pragma warning disable SYSLIB0004
namespace LWPlatform
{
    class CommonDataAccessClass
    {
        /// <summary>
        /// Shared by every instance and by the static methods; the constructor and
        /// GetStateTransitionsTable both reassign it, so creating a new instance replaces the
        /// database handle for all callers.
        /// </summary>
        static Database db;
        /// <summary>
        /// Working copy of the transitions for the object type last loaded. Rows added, edited or
        /// marked deleted here reach the database only when saveStateTransitions runs.
        /// </summary>
        public static System.Data.DataTable dtStateTransition;
        /// <summary>
        /// Set by GetStateTransitionsTable. Its select connection is opened and closed around the
        /// save, and its generated commands write the changes of dtStateTransition.
        /// </summary>
        private static System.Data.Common.DbDataAdapter daStateTransition;
        /// <summary>
        /// Copies of the rows removed since the last load or save. After the adapter update they
        /// drive the cleanup of location rows, and then the table is emptied.
        /// </summary>
        private static System.Data.DataTable dtStateTransitionDeleted;
        private string MSG_TITLE = "PRILETOR" + " - " + "State Management";

        /// <summary>
        /// Values copied once at construction, so later changes to CommanPropertyClass are not seen
        /// by this instance. Methods that read CommanPropertyClass directly see the values current
        /// at call time.
        /// </summary>
        private string mstrObjectType = "";
        private string mstrStartState = "";
        private string mstrEndState = "";
        private string mstrTransitionMode = "";
        private string mstrRule = "";
        private string mstrManualPrivs = "";
        private string mstrPriority = "";
        private string mstrNotifyType = "";
        private string mstrNotifyTarget = "";
        private string mstrDialog = "";
        private string mstrActionCode = "";

        /// <summary>
        /// If any property read throws, for example ToUpper on a null ObjectName, the error is
        /// logged. Fields already assigned keep their values and the rest stay empty strings. The
        /// object type is upper-cased, so later comparisons with "SAMPLE" or "QAQCBATCH" match
        /// whatever case the caller used.
        /// </summary>
        public CommonDataAccessClass()
        {
            try
            {
                db = LogonInfo.CreateDatabase();

                MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "State Management");
                mstrObjectType = CommanPropertyClass.ObjectName.ToUpper();
                mstrStartState = CommanPropertyClass.StartState;
                mstrEndState = CommanPropertyClass.EndState;
                mstrTransitionMode = CommanPropertyClass.TransitionType;
                mstrRule = CommanPropertyClass.AutoRule;
                mstrManualPrivs = CommanPropertyClass.Privilege;
                mstrPriority = CommanPropertyClass.Priority;
                mstrDialog = CommanPropertyClass.Manual_eSign;
                mstrNotifyType = CommanPropertyClass.NotifyType;
                mstrNotifyTarget = CommanPropertyClass.NotifyTarget;
                mstrActionCode = CommanPropertyClass.ActionCode;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// The mode must equal "Manual" exactly, so "manual" skips the check. An action code of
        /// only spaces counts as missing. Example: mode "Manual" and code "  " shows the message
        /// and returns false.
        /// </summary>
        public bool CheckActionCode()
        {
            try
            {
                if (mstrTransitionMode =="Manual" && mstrActionCode.Trim().Length==0)
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Manual transitions must have action code"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other checks, this passes the exception on to the caller instead of
                // logging it.
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Order of checks: required fields and notification pairing, then the start-state rule,
        /// then the manual-transition rules. An exception is logged and treated as a failed
        /// validation.
        /// </summary>
        public bool ValidateStateTransition()
        {
            try
            {
                if (!CheckRequiredParameters(mstrObjectType, mstrStartState, mstrEndState, mstrTransitionMode, mstrPriority))
                {
                    return false;
                }

                // "ANY_STATE" is matched in any case and skips the StateMaster lookup in
                // CheckTransMode. Its only restriction is that the mode may not be "Automatic",
                // also compared in any case.
                if (String.Equals(mstrStartState, "ANY_STATE", StringComparison.OrdinalIgnoreCase))
                {
                    if (String.Equals(mstrTransitionMode, "Automatic", StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "This start state cannot be used with automatic transactions"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
                else
                {
                    if (!CheckTransMode(mstrObjectType, mstrStartState, mstrTransitionMode))
                    {
                        return false;
                    }
                }

                // This comparison is case-sensitive, while the "Automatic" test above ignores
                // case.
                if (mstrTransitionMode == "Manual")
                {
                    // For SAMPLE and QAQCBATCH a manual transition may carry a rule; any other
                    // object with a non-empty rule is rejected. Because of the else-if, the
                    // priority check runs only when the rule check passes. Example: object "TEST",
                    // rule "", priority "5" fails with the priority message, while "SAMPLE", rule
                    // "R", priority "0" passes.
                    if (mstrObjectType != "SAMPLE" && mstrObjectType != "QAQCBATCH" && mstrRule != "")
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Manual transitions must not have rules"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                    else if (mstrPriority != "0")
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Manual transitions must have priority 0"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds the 13-column layout shared by the working table and the deleted-row table. The
        /// key is the five columns ObjectType, StartState, EndState, TransMode and AutoPriority.
        /// Two transitions between the same states can therefore coexist here if mode or priority
        /// differ, and a row repeating all five raises a ConstraintException when added.
        /// </summary>
        private static DataTable createStateTransSchema()
        {
            DataTable stateTransTable = new DataTable("StateTransitions");
            DataColumn[] PKColumn = new DataColumn[5];
            DataColumn column = new DataColumn("ObjectType", System.Type.GetType("System.String"));
            PKColumn[0] = column;
            stateTransTable.Columns.Add(column);

            column = new DataColumn("StartState", System.Type.GetType("System.String"));
            PKColumn[1] = column;
            stateTransTable.Columns.Add(column);

            column = new DataColumn("EndState", System.Type.GetType("System.String"));
            PKColumn[2] = column;
            stateTransTable.Columns.Add(column);

            column = new DataColumn("TransMode", System.Type.GetType("System.String"));
            PKColumn[3] = column;
            stateTransTable.Columns.Add(column);

            // Int32 column, so string priorities assigned later are converted, and text that is
            // not numeric throws.
            column = new DataColumn("AutoPriority", System.Type.GetType("System.Int32"));
            PKColumn[4] = column;
            stateTransTable.Columns.Add(column);

            column = new DataColumn("AutoRules", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            column = new DataColumn("ManualPrivs", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            column = new DataColumn("ManualESignDialog", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            column = new DataColumn("NotifyType", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            column = new DataColumn("NotifyTarget", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            column = new DataColumn("Comments", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            column = new DataColumn("ActionCode", System.Type.GetType("System.String"));
            stateTransTable.Columns.Add(column);

            // Ordering column, used by the load query's ORDER BY and by GetMaxStateTransRowOrder.
            // It is not part of the key.
            column = new DataColumn("TempRowOrder", System.Type.GetType("System.Int32"));
            stateTransTable.Columns.Add(column);

            // Having a primary key also makes Fill merge rows with matching key values instead of
            // appending duplicates.
            stateTransTable.PrimaryKey = PKColumn;

            return stateTransTable;
        }

        /// <summary>
        /// Replaces the static working table with a fresh one, fills it with the object's rows in
        /// TempRowOrder order, keeps the adapter for the later save, and starts an empty
        /// deleted-row table. On failure the error is logged, the returned table may be empty, and
        /// the deleted-row table is not reset.
        /// </summary>
        public static DataTable GetStateTransitionsTable(string ObjectType)
        {
            DbCommand dcStateTransitions;
            DbConnection dcnStateTransitions;

            // Doubling quotes keeps a value inside the literal; for example O'K becomes 'O''K'.
            string sql = "Select * from StateTransitions WHERE ObjectType = '" + ObjectType.Replace("'", "''") + "' Order BY TempRowOrder";
            try
            {
                dtStateTransition = createStateTransSchema();

                db = LogonInfo.CreateDatabase();
                dcStateTransitions = db.DbProviderFactory.CreateCommand();
                // This connection stays attached to the select command. Fill opens and closes it
                // itself, and saveStateTransitions reuses it.
                dcnStateTransitions = db.CreateConnection();
                dcStateTransitions = db.GetSqlStringCommand(sql);

                dcStateTransitions.CommandType = CommandType.Text;
                dcStateTransitions.Connection = dcnStateTransitions;

                daStateTransition = db.GetDataAdapter();
                daStateTransition.SelectCommand = dcStateTransitions;
                daStateTransition.Fill(dtStateTransition);

                // Reloading discards any deletions that were recorded but not yet saved.
                dtStateTransitionDeleted = createStateTransSchema();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }

            return dtStateTransition;
        }

        /// <summary>
        /// Writes every pending change of dtStateTransition in one adapter update, then removes the
        /// Transition_Location and State_Location rows tied to each recorded deletion.
        /// GetStateTransitionsTable must have run first, since both the body and the finally block
        /// use daStateTransition. If the update throws, the error is logged, the cleanup is skipped
        /// and the recorded deletions are kept for the next save.
        /// </summary>
        public void saveStateTransitions()
        {
            string sql = "";
            try
            {
                // Opened here so the command builder's schema lookup and the generated commands
                // run on one open connection, which the finally block closes.
                if (daStateTransition.SelectCommand.Connection.State == ConnectionState.Closed)
                {
                    daStateTransition.SelectCommand.Connection.Open();
                }

                // The builder derives INSERT, UPDATE and DELETE from the adapter's select. Update
                // and delete commands can only be generated when the selected table exposes a key
                // or unique column.
                DbCommandBuilder cb = db.DbProviderFactory.CreateCommandBuilder();
                cb.DataAdapter = daStateTransition;
                daStateTransition.InsertCommand = cb.GetInsertCommand();
                daStateTransition.UpdateCommand = cb.GetUpdateCommand();
                daStateTransition.DeleteCommand = cb.GetDeleteCommand();
                // Runs INSERT for added rows, UPDATE for modified rows and DELETE for rows marked
                // deleted, then accepts the changes in the table.
                daStateTransition.Update(dtStateTransition);

                if (dtStateTransitionDeleted.Rows.Count > 0)
                {
                    for (int i = 0; i < dtStateTransitionDeleted.Rows.Count; i++)
                    {
                        // The values are trimmed and quote-doubled. Transition_Location names its
                        // object column Object_Name, so the row's ObjectType is compared with that
                        // column.
                        sql = "DELETE FROM Transition_Location where StartState='" + dtStateTransitionDeleted.Rows[i]["StartState"].ToString().Replace("'", "''").Trim() + "' AND Object_Name ='" + dtStateTransitionDeleted.Rows[i]["ObjectType"].ToString().Replace("'", "''").Trim() + "' AND EndState='" + dtStateTransitionDeleted.Rows[i]["EndState"].ToString().Replace("'", "''").Trim() + "'";
                        db.ExecuteNonQuery(CommandType.Text, sql);

                        // Also removes the state location rows for the start state and the end
                        // state of each deleted transition, but only for a state that no longer
                        // exists in StateMaster.
                        sql = "DELETE  FROM State_Location where ((State='" + dtStateTransitionDeleted.Rows[i]["StartState"].ToString().Replace("'", "''").Trim() + "' AND Object_Name ='" + dtStateTransitionDeleted.Rows[i]["ObjectType"].ToString().Replace("'", "''").Trim() + "') OR (State='" + dtStateTransitionDeleted.Rows[i]["EndState"].ToString().Replace("'", "''").Trim() + "' AND Object_Name ='" + dtStateTransitionDeleted.Rows[i]["ObjectType"].ToString().Replace("'", "''").Trim() + "')) AND NOT EXISTS (SELECT 1 FROM StateMaster WHERE StateMaster.ObjectType = State_Location.Object_Name AND StateMaster.StateName = State_Location.State)";
                        db.ExecuteNonQuery(CommandType.Text, sql);
                    }

                    // Emptied only after every cleanup statement has run, so a later save does not
                    // repeat them.
                    dtStateTransitionDeleted.Rows.Clear();
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
            finally
            {
                if (daStateTransition.SelectCommand.Connection.State == ConnectionState.Open)
                {
                    daStateTransition.SelectCommand.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Each argument is compared with "" only, so a null or all-space value passes. The checks
        /// stop at the first empty field in the order type, start, end, mode, priority. Example:
        /// start "A", end "" shows "End state must be added" and does not check mode or priority.
        /// </summary>
        public bool CheckRequiredParameters(string strObjectType, string strStartState, string strEndState, string strTransitionMode, string strPriority)
        {
            try
            {
                if (strObjectType == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Object type must be added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                if (strStartState == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Start state must be added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                if (strEndState == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "End state must be added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                if (strTransitionMode == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Transition mode must be added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                if (strPriority == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Priority must be added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                // The notification pair is taken from the snapshot fields, not from the arguments.
                if (!CheckNotificationDetails(mstrNotifyType, mstrNotifyTarget))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Notification details must be complete"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// True when at least one row has this object, start and end, regardless of mode or
        /// priority, so it is stricter than the in-memory key. It queries the database only, so
        /// unsaved rows in dtStateTransition are not seen. A database error also returns false.
        /// </summary>
        public bool CheckTransitionExist(string strObjectType, string strStartState, string strEndState)
        {
            string sql = "";
            DataSet dsState = new DataSet();

            try
            {
                sql = "Select * from StateTransitions Where  ObjectType = '" + strObjectType.Replace("'", "''") + "' And StartState = '" + strStartState.Replace("'", "''") + "' AND EndState = '" + strEndState.Replace("'", "''") + "'";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    if (dsState.Tables[0].Rows.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same query as CheckTransitionExist, but true only when two or more rows match. Example:
        /// one stored A to B row gives false, two give true.
        /// </summary>
        public bool CheckDoublingTransitionExist(string strObjectType, string strStartState, string strEndState)
        {
            try
            {
                string sql = "Select * from StateTransitions Where  ObjectType = '" + strObjectType.Replace("'", "''") + "' And StartState = '" + strStartState.Replace("'", "''") + "' AND EndState = '" + strEndState.Replace("'", "''") + "'";

                using (DataSet dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    if (dsState.Tables[0].Rows.Count > 1)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the StateType of the start state. When it is TRANSIENT in any case, the mode's
        /// first letter must be "A" in any case, so "automatic" passes and "Manual" fails. If the
        /// state has no StateMaster row, Rows[0] throws and the method returns false with only a
        /// log entry and no message.
        /// </summary>
        public bool CheckTransMode(string strObjectType, string strStartState, string strTransMode)
        {
            string sql = "";
            string strState = "";
            DataSet dsState = new DataSet();

            try
            {
                sql = "Select StateType from StateMaster Where ObjectType = '" + strObjectType.Replace("'", "''") + "' And StateName = '" + strStartState.Replace("'", "''") + "'";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    strState = dsState.Tables[0].Rows[0]["StateType"].ToString();
                }

                // The mode is read only for transient states because of the short-circuit, so an
                // empty mode throws from Substring only in that case.
                if (strState.ToUpper() == "TRANSIENT" && (strTransMode.Substring(0, 1)).ToUpper() != "A")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Transition mode must be automatic"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// False as soon as any row has a rule together with priority "0". Values are compared as
        /// text, and a database null becomes "" through ToString, so a row with a null rule counts
        /// as having no rule. An empty table gives true.
        /// </summary>
        public bool CheckPriorityForAutoTrans(DataTable dtState)
        {

            string strPriority = "";

            try
            {
                for (int i = 0; i < dtState.Rows.Count; i++)
                {
                    strPriority = dtState.Rows[i]["AutoPriority"].ToString();

                    if (dtState.Rows[i]["AutoRules"].ToString() != "" && strPriority == "0")
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Allows at most one row without a rule. Example: rules "", "R", "" return false at the
        /// third row; an empty table gives true.
        /// </summary>
        public bool CheckRulesForAutoTrans(DataTable dtState)
        {

            bool blnFound = false;

            try
            {
                for (int i = 0; i < dtState.Rows.Count; i++)
                {
                    if (dtState.Rows[i]["AutoRules"].ToString() == "")
                    {
                        if (blnFound)
                        {
                            return false;
                        }

                        blnFound = true;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Only the first row without a rule decides: true when its priority is "0", false
        /// otherwise. A table with no such row also gives false, so rows with rules after that
        /// first row are never examined.
        /// </summary>
        public bool CheckPriorityForDefaultAutoTrans(DataTable dtState)
        {

            string strPriority = "";

            try
            {
                for (int i = 0; i < dtState.Rows.Count; i++)
                {
                    strPriority = dtState.Rows[i]["AutoPriority"].ToString();

                    if (dtState.Rows[i]["AutoRules"].ToString() == "")
                    {
                        if (strPriority != "0")
                        {
                            return false;
                        }

                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// True when any row has an empty or null AutoRules, checked in row order.
        /// </summary>
        public bool CheckDefaultState(DataTable dtState)
        {
            try
            {
                for (int i = 0; i < dtState.Rows.Count; i++)
                {
                    if (dtState.Rows[i]["AutoRules"].ToString() == "")
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// True only when exactly one row has no rule. Zero or two such rows give false, as does an
        /// exception during the count.
        /// </summary>
        public bool CheckDefaultStateCount(DataTable states)
        {
            int emptyRuleCount = 0;
            try
            {
                for (int i = 0; i < states.Rows.Count; i++)
                {
                    if (states.Rows[i]["AutoRules"].ToString() == "")
                    {
                        emptyRuleCount = emptyRuleCount + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }

            return emptyRuleCount == 1;
        }

        /// <summary>
        /// Checks whether the name appears in StateMaster for any object type, since the query does
        /// not filter by ObjectType. A stored empty name counts as not found.
        /// </summary>
        public bool CheckConsistency(string strStateName)
        {
            string sql = "";
            string strFoundStateName = "";
            DataSet dsState = new DataSet();

            try
            {
                sql = "Select StateName from StateMaster Where StateName = '" + strStateName.Replace("'", "''") + "'";
                strFoundStateName = "";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    if (dsState.Tables[0].Rows.Count > 0)
                    {
                        strFoundStateName = dsState.Tables[0].Rows[0]["StateName"].ToString();
                    }
                }

                if (strFoundStateName != "")
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Notification type and target must both be set or both be empty. Example: type set and
        /// target "" gives false.
        /// </summary>
        private bool CheckNotificationDetails(string strNotificationType, string strNotificationTarget)
        {
            if ((strNotificationType != "" && strNotificationTarget != "") || (strNotificationType == "" && strNotificationTarget == ""))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads CommanPropertyClass at call time instead of the snapshot, and does not upper-case
        /// the object name. "ADD" returns true when any transition from the same object and start
        /// state already uses the action code. Any other mode returns true only when such a
        /// transition leads to a different end state, so the transition being edited does not
        /// conflict with itself. Example: a stored A to B transition with the same code gives false
        /// when editing A to B and true when editing A to C.
        /// </summary>
        public bool CheckActionCodeForManualTrans(string strTransMode)
        {
            string sql = String.Empty;
            string strObject = CommanPropertyClass.ObjectName.Replace("'", "''");
            string strStartState = CommanPropertyClass.StartState.Replace("'", "''");
            string strTransitionType = CommanPropertyClass.TransitionType;
            string strEndState = CommanPropertyClass.EndState;
            string strActionCode = CommanPropertyClass.ActionCode.Replace("'", "''");

            try
            {
                if (strTransMode == "ADD")
                {
                    sql = "SELECT ActionCode FROM StateTransitions WHERE ObjectType='" + strObject + "' AND StartState='" + strStartState + "' AND ActionCode = '" + strActionCode + "'";
                    // ExecuteScalar returns null when the query yields no row, which means the
                    // code is free.
                    if (db.ExecuteScalar(CommandType.Text, sql) != null)
                    {
                        return true;
                    }
                }
                else
                {
                    sql = "SELECT StartState,EndState,ActionCode FROM StateTransitions WHERE ObjectType='" + strObject + "' AND StartState='" + strStartState + "' AND ActionCode = '" + strActionCode + "'";
                    using (DataSet rds = db.ExecuteDataSet(CommandType.Text, sql))
                    {
                        if (rds != null)
                        {
                            DataTable dtTable = rds.Tables[0];

                            if (dtTable.Rows.Count > 0)
                            {
                                for (int J = 0; J < dtTable.Rows.Count; J++)
                                {
                                    // Item 1 is EndState because of the column order in the
                                    // select. The comparison is case-sensitive and untrimmed.
                                    if (strEndState != dtTable.Rows[J].ItemArray[1].ToString())
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Validates the snapshot, rejects a start and end pair already stored in the database, and
        /// appends the new row to the working table only. The database changes when
        /// saveStateTransitions runs.
        /// </summary>
        public bool SaveStateTransitions()
        {
            try
            {
                if (ValidateStateTransition())
                {
                    if (CheckTransitionExist(mstrObjectType, mstrStartState, mstrEndState))
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "State transition already exist"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return false;
                    }

                    DataRow dr = dtStateTransition.NewRow();
                    dr["ObjectType"] = mstrObjectType;
                    dr["StartState"] = mstrStartState;
                    dr["EndState"] = mstrEndState;
                    // Only the first letter of the mode is stored, so "Manual" is saved as "M". An
                    // empty mode string makes Substring throw, which is logged and returns false.
                    dr["TransMode"] = mstrTransitionMode.Substring(0, 1).Replace("'", "''");

                    // The string priority is converted to the Int32 column, and non-numeric text
                    // throws, is logged and returns false.
                    dr["AutoPriority"] = mstrPriority;
                    dr["AutoRules"] = mstrRule;
                    dr["ManualPrivs"] = mstrManualPrivs;
                    dr["ManualESignDialog"] = mstrDialog;
                    dr["NotifyType"] = mstrNotifyType;
                    dr["NotifyTarget"] = mstrNotifyTarget;
                    dr["Comments"] = "";
                    dr["ActionCode"] = mstrActionCode;
                    dr["TempRowOrder"] = GetMaxStateTransRowOrder();

                    // A row whose five key values already exist in memory raises a
                    // ConstraintException here, which is logged and returns false.
                    dtStateTransition.Rows.Add(dr);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Next TempRowOrder value: the current maximum plus one, or 0 for an empty table. Example:
        /// orders 0, 1 and 4 give 5. The empty catch also yields 0 when the maximum is null or does
        /// not fit Convert.ToInt16's range.
        /// </summary>
        private int GetMaxStateTransRowOrder()
        {
            int intRows = 0;

            try
            {
                if (dtStateTransition != null && dtStateTransition.Rows.Count != 0)
                {
                    intRows = Convert.ToInt16(dtStateTransition.Compute("MAX(TEMPROWORDER)", string.Empty)) + 1;
                }
            }
            catch
            {
            }
            return intRows;
        }

        /// <summary>
        /// Finds the first in-memory row with the old object, start and end, and overwrites it with
        /// the snapshot values, leaving Comments and TempRowOrder as they were. It returns true
        /// after validation even when no row matched, and it does not check whether the new start
        /// and end pair is already used.
        /// </summary>
        public bool UpdateStateTransitions(string strOldObject, string strOldStartState, string strOldEndState)
        {
            try
            {
                if (ValidateStateTransition())
                {
                    DataRow[] foundRows = null;

                    // Filter expression for DataTable.Select, where a quote inside a literal is
                    // also written twice.
                    foundRows = dtStateTransition.Select("ObjectType = '" + strOldObject.Replace("'", "''") + "' AND StartState = '" + strOldStartState.Replace("'", "''") + "' AND EndState = '" + strOldEndState.Replace("'", "''") + "'");

                    if (foundRows.Length != 0)
                    {
                        int rowIndex = dtStateTransition.Rows.IndexOf(foundRows[0]);

                        dtStateTransition.Rows[rowIndex]["ObjectType"] = mstrObjectType;
                        dtStateTransition.Rows[rowIndex]["StartState"] = mstrStartState;
                        dtStateTransition.Rows[rowIndex]["EndState"] = mstrEndState;
                        dtStateTransition.Rows[rowIndex]["TransMode"] = mstrTransitionMode.Substring(0, 1).Replace("'", "''");
                        dtStateTransition.Rows[rowIndex]["AutoPriority"] = mstrPriority;
                        dtStateTransition.Rows[rowIndex]["AutoRules"] = mstrRule;
                        dtStateTransition.Rows[rowIndex]["ManualPrivs"] = mstrManualPrivs;
                        dtStateTransition.Rows[rowIndex]["ManualESignDialog"] = mstrDialog;
                        dtStateTransition.Rows[rowIndex]["NotifyType"] = mstrNotifyType;
                        dtStateTransition.Rows[rowIndex]["NotifyTarget"] = mstrNotifyTarget;
                        dtStateTransition.Rows[rowIndex]["ActionCode"] = mstrActionCode;
                    }

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Renames a state directly in the database, first where it is a start state and then where
        /// it is an end state, for the snapshot object type. Example: renaming OPEN to NEW turns an
        /// OPEN to OPEN row into NEW to NEW across the two statements. The statements are separate,
        /// so a failure in the second leaves the first applied. The in-memory table is not touched.
        /// </summary>
        public bool UpdateStateTransitions(string strOldState, string strNewState)
        {
            string sql = "";

            try
            {
                sql = "Update StateTransitions Set StartState = '" + strNewState.Replace("'", "''") + "' WHERE ObjectType = '" + mstrObjectType.Replace("'", "''") + "' AND StartState = '" + strOldState.Replace("'", "''") + "'";
                db.ExecuteNonQuery(CommandType.Text, sql);

                sql = "Update StateTransitions Set EndState = '" + strNewState.Replace("'", "''") + "' WHERE ObjectType = '" + mstrObjectType.Replace("'", "''") + "' AND EndState = '" + strOldState.Replace("'", "''") + "'";
                db.ExecuteNonQuery(CommandType.Text, sql);

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Renames the action code on every stored transition of the snapshot object type; the
        /// in-memory table is not touched.
        /// </summary>
        public bool UpdateStateTransitionsAsPerActionCode(string strOldActionCode, string strNewActionCode)
        {
            string sql = "";

            try
            {
                sql = "Update StateTransitions Set ActionCode = '" + strNewActionCode.Replace("'", "''") + "' WHERE ObjectType = '" + mstrObjectType.Replace("'", "''") + "' AND ActionCode = '" + strOldActionCode.Replace("'", "''") + "'";
                db.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Static and call-time: it reads the current CommanPropertyClass values and the static
        /// tables, so GetStateTransitionsTable must have run. It records a copy of the first
        /// matching row, then marks that row deleted. The database changes at saveStateTransitions.
        /// It returns true even when nothing matched.
        /// </summary>
        public static bool DeleteStateTransitions()
        {
            string strObjectType = "";
            string strStartState = "";
            string strEndState = "";

            strObjectType = CommanPropertyClass.ObjectName;
            strStartState = CommanPropertyClass.StartState;
            strEndState = CommanPropertyClass.EndState;

            try
            {
                string sql = "Delete FROM StateTransitions WHERE ObjectType = '" + strObjectType.Replace("'", "''") + "' AND StartState = '" + strStartState.Replace("'", "''") + "' AND EndState = '" + strEndState.Replace("'", "''") + "'";

                DataRow[] foundRows = null;
                foundRows = dtStateTransition.Select("ObjectType = '" + strObjectType.Replace("'", "''") + "' AND StartState = '" + strStartState.Replace("'", "''") + "' AND EndState = '" + strEndState.Replace("'", "''") + "'");
                if (foundRows.Length != 0)
                {
                    // The values are copied before Delete because a deleted row's current values
                    // can no longer be read, and saveStateTransitions needs them for the location
                    // cleanup. If the same key is already recorded, Add throws and the row is left
                    // undeleted.
                    DataRow dr = dtStateTransitionDeleted.NewRow();

                    dr["ObjectType"] = foundRows[0]["ObjectType"];
                    dr["StartState"] = foundRows[0]["StartState"];
                    dr["EndState"] = foundRows[0]["EndState"];
                    dr["TransMode"] = foundRows[0]["TransMode"];
                    dr["AutoPriority"] = foundRows[0]["AutoPriority"];
                    dr["AutoRules"] = foundRows[0]["AutoRules"];
                    dr["ManualPrivs"] = foundRows[0]["ManualPrivs"];
                    dr["ManualESignDialog"] = foundRows[0]["ManualESignDialog"];
                    dr["NotifyType"] = foundRows[0]["NotifyType"];
                    dr["NotifyTarget"] = foundRows[0]["NotifyTarget"];
                    dr["Comments"] = "";
                    dr["ActionCode"] = foundRows[0]["ActionCode"];
                    dr["TempRowOrder"] = 0;

                    dtStateTransitionDeleted.Rows.Add(dr);

                    int rowIndex = dtStateTransition.Rows.IndexOf(foundRows[0]);

                    // A row added since the load is removed from the table outright; a loaded row
                    // is kept with the Deleted state so the adapter issues a DELETE.
                    dtStateTransition.Rows[rowIndex].Delete();

                }

                return true;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deletes from the database every transition of the current object that starts or ends at
        /// the state. Transition_Location rows for the state are removed only when at least one
        /// transition was deleted, and the return value reports whether any was.
        /// </summary>
        public bool DeleteStateTransitions(string StateName)
        {
            string sql = "";
            string strObjectType = "";

            strObjectType = CommanPropertyClass.ObjectName;

            try
            {
                sql = "Delete FROM StateTransitions WHERE ObjectType = '" + strObjectType.Replace("'", "''") + "' AND (StartState = '" + StateName.Replace("'", "''") + "' OR EndState = '" + StateName.Replace("'", "''") + "' )";

                if (db.ExecuteNonQuery(CommandType.Text, sql) > 0)
                {
                    sql = "Delete FROM Transition_Location WHERE Object_Name = '" + strObjectType.Replace("'", "''") + "' AND (StartState = '" + StateName.Replace("'", "''") + "' OR EndState = '" + StateName.Replace("'", "''") + "' )";
                    db.ExecuteNonQuery(CommandType.Text, sql);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// The affected rows are read before the DELETE because their start and end pairs are gone
        /// afterwards and are needed to remove the matching Transition_Location rows.
        /// </summary>
        public bool DeleteStateTransitionsAsPerActionCode(string strActionCode)
        {

            string sql = "";
            string strObjectType = "";
            DataTable dtChangedStateTransition = null;

            strObjectType = CommanPropertyClass.ObjectName;

            try
            {
                sql = "SELECT ObjectType, StartState,EndState,ActionCode,TransMode,AutoPriority FROM StateTransitions WHERE ObjectType = '" + strObjectType.Replace("'", "''") + "' AND ActionCode = '" + strActionCode.Replace("'", "''") + "'";

                using (DataSet dsChangedStateTransition = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    if (dsChangedStateTransition != null)
                    {
                        dtChangedStateTransition = dsChangedStateTransition.Tables[0];
                    }
                }

                sql = "DELETE FROM StateTransitions WHERE ObjectType = '" + strObjectType.Replace("'", "''") + "' AND ActionCode = '" + strActionCode.Replace("'", "''") + "'";

                if (db.ExecuteNonQuery(CommandType.Text, sql) > 0)
                {
                    if(dtChangedStateTransition !=null)
                    {
                        for(int i=0;i<dtChangedStateTransition.Rows.Count;i++)        
                        {
                            // Items 1 and 2 are StartState and EndState, following the column
                            // order of the earlier select.
                            sql = "DELETE FROM Transition_Location WHERE Object_Name = '" + strObjectType.Replace("'", "''") + "' AND StartState = '" + dtChangedStateTransition.Rows[i].ItemArray[1].ToString().Replace("'", "''") + "' AND EndState = '" + dtChangedStateTransition.Rows[i].ItemArray[2].ToString().Replace("'", "''") + "'";
                            db.ExecuteNonQuery(CommandType.Text, sql);
                        }
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Uses StateObjectName and StateName, not the transition properties. State_Location rows
        /// are removed only when the StateMaster row was deleted. Transitions that use the state
        /// are left unchanged.
        /// </summary>
        public bool DeleteState()
        {
            string sql = "";
            string strObject = "";
            string strState = "";

            strObject = CommanPropertyClass.StateObjectName;
            strState = CommanPropertyClass.StateName;

            try
            {
                sql = "Delete FROM StateMaster WHERE ObjectType = '" + strObject.Replace("'", "''") + "' AND StateName = '" + strState.Replace("'", "''") + "'";
                if (db.ExecuteNonQuery(CommandType.Text, sql) > 0)
                {
                    sql = "Delete FROM State_Location WHERE Object_Name = '" + strObject.Replace("'", "''") + "' AND State = '" + strState.Replace("'", "''") + "'";
                    db.ExecuteNonQuery(CommandType.Text, sql);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Removes only the ACTIONCODES row; transitions that still carry the code are unchanged.
        /// </summary>
        public bool DeleteActionCode()
        {
            string sql = "";
            string strObject = "";
            string strActionCode = "";

            strObject = CommanPropertyClass.ObjectName;
            strActionCode = CommanPropertyClass.ActionCode;

            try
            {
                sql = "DELETE FROM ACTIONCODES WHERE OBJECTTYPE = '" + strObject.Replace("'", "''") + "' AND ACTIONCODE = '" + strActionCode.Replace("'", "''") + "'";
                if (db.ExecuteNonQuery(CommandType.Text, sql) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads stored transitions from the database, not the working table, for the snapshot
        /// object type, highest priority first. On error the empty table created at the start is
        /// returned.
        /// </summary>
        public DataTable GetStateTransitions(string StartState)
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            sql = "Select * from StateTransitions Where ObjectType = '" + mstrObjectType.ToUpper().Replace("'", "''") + "' AND StartState = '" + StartState.Replace("'", "''") + "' ORDER BY StateTransitions.AutoPriority DESC";
            try
            {
                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }

        }

        public DataTable GetStartStates(string strLWObject)
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            try
            {
                sql = "Select StateName From StateMaster WHERE ObjectType = '" + strLWObject.Replace("'", "''") + "'";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }
        }

        /// <summary>
        /// Returns the stored default-state setting. A missing row or a null value gives an empty
        /// string through Convert.ToString, as does an error.
        /// </summary>
        public string GetDefaultStates()
        {
            string sql = "";

            try
            {
                sql = "SELECT DATA FROM DATASTORE WHERE KEY1 = 'CNF' AND KEY2 = 'WORKFLOWDEFAULTSTATE' AND KEY3 = 'ALL_USERS' ";
                return Convert.ToString(db.ExecuteScalar(CommandType.Text, sql));
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return String.Empty;
            }
        }

        public DataTable GetEndStates(string strLWObject)
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            try
            {
                // The query compares with the text 'NULL'. Rows whose StateType is a database NULL
                // are also left out, because a comparison with NULL is never true in SQL.
                sql = "Select StateName From StateMaster WHERE StateType <> 'NULL' AND ObjectType = '" + strLWObject.Replace("'", "''") + "'";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }
        }

        public DataTable GetPrivileges()
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            try
            {
                sql = "Select URVALUE From PRIVS";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }
        }

        public DataTable GetNotificationTypes()
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            try
            {
                sql = "Select MsgTypeName From BMessageTypes WHERE IsNotification = 1";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }
        }

        public DataTable GetLWObjects()
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            try
            {
                sql = "Select distinct Object_Name, Object_DisplayName From LWObjects order by Object_DisplayName";

                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }
        }

        public DataTable GetActionCodes(string strLWObject)
        {
            DataSet dsState = new DataSet();
            DataTable dtView = new DataTable();
            string sql = "";

            try
            {
                // The union adds a blank display entry with code '0' in front of the object's
                // codes. UNION removes duplicates, so it appears once even though it is selected
                // from every ACTIONCODES row, and it is missing when ACTIONCODES is empty. The
                // entries are sorted as text by ACTIONCODE.
                sql = "SELECT '' AS \"ACTION CODE\",'0' AS ACTIONCODE FROM ACTIONCODES UNION (SELECT ACTIONCODE AS \"ACTION CODE\",ACTIONCODE FROM ACTIONCODES WHERE OBJECTTYPE = '" + strLWObject.Replace("'", "''") + "') ORDER BY ACTIONCODE";
                using (dsState = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    dtView = dsState.Tables[0];
                }

                return dtView;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return dtView;
            }
        }

        /// <summary>
        /// Returns an empty string when the code has no row for the object or the lookup fails.
        /// </summary>
        public string GetActionLabel(string strActionCode, string strObject)
        {
            string actionLabel = string.Empty;
            strActionCode = strActionCode.Replace("'", "''");
            strObject = strObject.Replace("'", "''");
            try
            {
                string sql = "SELECT ACTIONLABEL FROM ACTIONCODES WHERE OBJECTTYPE = '" + strObject + "' AND ACTIONCODE='" + strActionCode + "'";
                object scalar = db.ExecuteScalar(CommandType.Text, sql);
                actionLabel = scalar != null ? scalar.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
            return actionLabel;
        }

        /// <summary>
        /// Returns an empty string when the code has no row for the object or the lookup fails.
        /// </summary>
        public string GetActionType(string strActionCode, string strObject)
        {
            string actionType = string.Empty;
            strActionCode = strActionCode.Replace("'", "''");
            strObject = strObject.Replace("'", "''");
            try
            {
                string sql = "SELECT ACTIONTYPE FROM ACTIONCODES WHERE OBJECTTYPE = '" + strObject + "' AND ACTIONCODE='" + strActionCode + "'";
                object scalar = db.ExecuteScalar(CommandType.Text, sql);
                actionType = scalar != null ? scalar.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
            return actionType;
        }

        /// <summary>
        /// Checks the code across all object types, unlike IsActionCodeAssociatedWithObject.
        /// </summary>
        public bool IsActionCodeExist(string strActionCode)
        {
            string sql = "";
            strActionCode = strActionCode.Replace("'", "''");

            try
            {
                sql = "SELECT ACTIONCODE FROM ACTIONCODES WHERE ACTIONCODE='" + strActionCode + "'";
                if (db.ExecuteScalar(CommandType.Text, sql) != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        public bool IsActionCodeAssociatedWithObject(string strActionCode, string strObject)
        {
            string sql = "";

            try
            {
                sql = "SELECT ACTIONCODE FROM ACTIONCODES WHERE OBJECTTYPE = '" + strObject.Replace("'", "''") + "' AND ACTIONCODE='" + strActionCode.Replace("'", "''") + "'";
                if (db.ExecuteScalar(CommandType.Text, sql) != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// True when another action code of the object already uses this label, so a code that
        /// reuses its own label does not conflict. The stored code is quote-doubled before the
        /// comparison, so a code containing a quote matches only when strActionCode is passed with
        /// its quotes doubled too.
        /// </summary>
        public bool IsActionLabelAssociatedWithObject(string strActionLabel, string strObject, string strActionCode)
        {
            string sql = "";

            try
            {
                sql = "SELECT ACTIONCODE FROM ACTIONCODES WHERE OBJECTTYPE = '" + strObject.Replace("'", "''") + "' AND ACTIONLABEL='" + strActionLabel.Replace("'", "''") + "'";
                using (DataSet rds = db.ExecuteDataSet(CommandType.Text, sql))
                {
                    if (rds != null)
                    {
                        DataTable dtTable = rds.Tables[0];

                        if (dtTable.Rows.Count > 0)
                        {
                            for (int J = 0; J < dtTable.Rows.Count; J++)
                            {
                                if (strActionCode != dtTable.Rows[J].ItemArray[0].ToString().Replace("'", "''"))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// True when the state name is defined for this object type in StateMaster; a database
        /// error also gives false.
        /// </summary>
        public bool IsStateAssociatedWithObject(string strState, string strObject)
        {
            string sql = "";

            try
            {
                sql = "Select StateName from StateMaster WHERE OBJECTTYPE = '" + strObject.Replace("'", "''") + "' AND StateName='" + strState.Replace("'", "''") + "'";
                if (db.ExecuteScalar(CommandType.Text, sql) != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                return false;
            }
        }
    }
}
#pragma warning restore SYSLIB0004
