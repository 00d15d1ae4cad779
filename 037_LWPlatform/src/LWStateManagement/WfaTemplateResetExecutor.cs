/*
 * Rebuilds the SAMPLE workflow configuration: inside one transaction it deletes every SAMPLE row
 * from STATETRANSITIONS and STATEMASTER and inserts a fixed set of transitions and states. Execute
 * owns the connection and transaction, runs ResetTransitions then ResetStates with the same
 * transaction, and commits only if both finish; any exception from them is logged to a file and
 * rolled back, so the tables end either fully replaced or unchanged. The only variation between
 * databases is the column-name spelling in the STATEMASTER insert, chosen from
 * LogonInfo.DatabaseType.
 */
using LWPlatform;
using static LWPlatform.Error;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LWStateManagement
{
    /// <summary>
    /// Holds no state; each Execute call opens its own connection, so calls do not affect one
    /// another.
    /// </summary>
    public class WfaTemplateResetExecutor
    {
        /// <summary>
        /// Returns true only after a successful commit. Opening the connection and beginning the
        /// transaction sit outside the try, so failures there propagate to the caller instead of
        /// returning false.
        /// </summary>
        public bool Execute()
        {
            bool executeSucceed = false;
            Database database = LogonInfo.CreateDatabase();
            using (DbConnection connection = database.CreateConnection())
            {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Computed inside the try, so a null DatabaseType is caught and rolled
                        // back like any other failure. Example: " oracle " trims and uppercases to
                        // ORACLE and selects the Oracle column list.
                        bool isOracle = LogonInfo.DatabaseType.Trim().ToUpperInvariant().Equals("ORACLE");
                        
                        // Passing the transaction to every ExecuteNonQuery keeps all deletes and
                        // inserts in the one unit that Commit or Rollback settles.
                        ResetTransitions(database, transaction);

                        ResetStates(database, transaction, isOracle);

                        transaction.Commit();
                        executeSucceed = true;
                    }
                    catch (Exception ex)
                    {
                        LWErrorHandler.LogErrorToFile(ex, SECURITY_LEVEL.IMPORTANT.ToString(), LOG_TYPE.ROLLING_FILE.ToString());
                        // Rollback undoes the deletes as well, restoring the previous SAMPLE rows,
                        // and executeSucceed stays false.
                        transaction.Rollback();
                    }
                }
            }
            // False covers every failure caught after the transaction began.
            return executeSucceed;
        }

        #region Utility Methods

        /// <summary>
        /// Reset transition for sample
        /// </summary>
        private void ResetTransitions(Database database, DbTransaction transaction)
        {
            // Each string is a VALUES tuple in the column order of the insert below: TempRowOrder,
            // ObjectType, StartState, EndState, TransMode, AutoPriority, AutoRules, ManualPrivs,
            // ManualESignDialog, NotifyType, NotifyTarget, Comments. Rows are grouped by start
            // state. 'A' rows carry an AutoPriority and a rule expression and no privilege; 'M'
            // rows have priority 0 and a privilege name, and only the VALIDATE_QUEUE to VALIDATED
            // manual row also has a rule. The start state 'NULL' is a quoted string, not SQL NULL,
            // and matches the 'NULL' state row inserted by ResetStates.
            List<string> sqlValues = new List<string>
            {
                "(0, 'SAMPLE', 'NULL', 'SAMP_NOT_READY', 'A', 0, '', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'NULL', 'SAMP_READY_TO_COLLECT', 'A', 3, 'SampLogedAtReady', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'NULL', 'SAMP_COLLECTED', 'A', 5, 'SampLogedAtCollected', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'NULL', 'SAMP_IN_TRANSIT', 'A', 6, 'SampLogedAtInTransit', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'NULL', 'SAMP_ANALYSIS_PENDING', 'A', 7, 'SampLogedAtPending', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'NULL', 'SAMP_ANALYSIS_COMPLETE', 'A', 9, 'SampHasTest AND SampHasNoPendingTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_NOT_READY', 'SAMP_READY_TO_COLLECT', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_NOT_READY', 'SAMP_DELETED', 'M', 0, '', 'PSPRELABDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_READY_TO_COLLECT', 'SAMP_NOT_READY', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_READY_TO_COLLECT', 'SAMP_COLLECTED', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_READY_TO_COLLECT', 'SAMP_NOT_COLLECTED', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_READY_TO_COLLECT', 'SAMP_RECEIVED', 'M', 0, '', 'PSLABRECEIPT', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_READY_TO_COLLECT', 'SAMP_DELETED', 'M', 0, '', 'PSPRELABDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_COLLECTED', 'SAMP_IN_TRANSIT', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_COLLECTED', 'SAMP_NOT_COLLECTED', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_COLLECTED', 'SAMP_READY_TO_COLLECT', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_COLLECTED', 'SAMP_RECEIVED', 'M', 0, '', 'PSLABRECEIPT', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_COLLECTED', 'SAMP_DELETED', 'M', 0, '', 'PSPRELABDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_NOT_COLLECTED', 'SAMP_COLLECTED', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_NOT_COLLECTED', 'SAMP_READY_TO_COLLECT', 'M', 0, '', 'PSPRELABMODIFY', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_NOT_COLLECTED', 'SAMP_RECEIVED', 'M', 0, '', 'PSLABRECEIPT', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_NOT_COLLECTED', 'SAMP_DELETED', 'M', 0, '', 'PSPRELABDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_IN_TRANSIT', 'SAMP_RECEIVED', 'M', 0, '', 'PSLABRECEIPT', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_IN_TRANSIT', 'SAMP_DELETED', 'M', 0, '', 'PSPRELABDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_RECEIVED', 'SAMP_ANALYSIS_PENDING', 'A', 0, '', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_RECEIVED', 'SAMP_COMPLETED', 'A', 5, 'NOT SampHasTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_PENDING', 'SAMP_ANALYSIS_COMPLETE', 'A', 0, 'SampHasTest AND SampHasNoPendingTest', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_PENDING', 'SAMP_COMPLETED', 'M', 0, '', 'SAMPINACTIVATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_PENDING', 'SAMP_DELETED', 'M', 0, '', 'SAMPDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_COMPLETE', 'SAMP_VALIDATE_QUEUE', 'A', 0, '', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_COMPLETE', 'SAMP_REPORT_QUEUE', 'A', 3, 'SampDoNotValidate OR SampAutoValidated', '', '', 'ADD_TO_VALIDATION_LOG', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_COMPLETE', 'SAMP_INVOICE_QUEUE', 'A', 5, '(SampDoNotValidate OR SampAutoValidated) AND (SampDoNotReport OR SampReportHasPassed)', '', '', 'ADD_TO_VALIDATION_LOG', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_COMPLETE', 'SAMP_COMPLETED', 'A', 7, '(SampDoNotValidate OR SampAutoValidated) AND (SampDoNotReport OR SampReportHasPassed) AND (SampDoNotInvoice OR SampInvoiceHasPassed)', '', '', 'ADD_TO_VALIDATION_LOG', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_ANALYSIS_COMPLETE', 'SAMP_ANALYSIS_PENDING', 'A', 9, 'SampHasPendingTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_VALIDATE_QUEUE', 'SAMP_ANALYSIS_PENDING', 'A', 0, 'SampHasPendingTest', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATE_QUEUE', 'SAMP_VALIDATED', 'M', 0, 'NOT (ForceAnalysisVal AND SampHasNotValidatedAnalysis)', 'SAMPVALIDATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATE_QUEUE', 'SAMP_COMPLETED', 'M', 0, '', 'SAMPINACTIVATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATE_QUEUE', 'SAMP_DELETED', 'M', 0, '', 'SAMPDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_VALIDATED', 'SAMP_REPORT_QUEUE', 'A', 0, '', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATED', 'SAMP_INVOICE_QUEUE', 'A', 5, 'SampDoNotReport OR SampReportHasPassed', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATED', 'SAMP_COMPLETED', 'A', 7, '(SampDoNotReport OR SampReportHasPassed) AND (SampDoNotInvoice OR SampInvoiceHasPassed)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATED', 'SAMP_ANALYSIS_COMPLETE', 'A', 9, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_VALIDATED', 'SAMP_ANALYSIS_PENDING', 'A', 11, 'SampHasPendingTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_REPORT_QUEUE', 'SAMP_REPORTED', 'M', 0, '', 'SAMPMODIFY', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_QUEUE', 'SAMP_REPORT_REJECTED', 'M', 0, '', 'REPORTRUN', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_QUEUE', 'SAMP_COMPLETED', 'M', 0, '', 'SAMPINACTIVATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_QUEUE', 'SAMP_ANALYSIS_COMPLETE', 'A', 3, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_QUEUE', 'SAMP_ANALYSIS_PENDING', 'A', 5, 'SampHasPendingTest', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_QUEUE', 'SAMP_DELETED', 'M', 0, '', 'SAMPDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_REPORT_REJECTED', 'SAMP_COMPLETED', 'M', 0, '', 'SAMPINACTIVATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_REJECTED', 'SAMP_ANALYSIS_COMPLETE', 'A', 3, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_REJECTED', 'SAMP_ANALYSIS_PENDING', 'A', 5, 'SampHasPendingTest', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORT_REJECTED', 'SAMP_DELETED', 'M', 0, '', 'SAMPDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_REPORTED', 'SAMP_INVOICE_QUEUE', 'A', 0, '', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORTED', 'SAMP_COMPLETED', 'A', 5, 'SampDoNotInvoice OR SampInvoiceHasPassed', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORTED', 'SAMP_ANALYSIS_COMPLETE', 'A', 7, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_REPORTED', 'SAMP_ANALYSIS_PENDING', 'A', 9, 'SampHasPendingTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_INVOICE_QUEUE', 'SAMP_INVOICED', 'M', 0, '', 'INVOICERUN', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_QUEUE', 'SAMP_INVOICE_REJECTED', 'M', 0, '', 'INVOICERUN', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_QUEUE', 'SAMP_COMPLETED', 'M', 0, '', 'SAMPINACTIVATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_QUEUE', 'SAMP_ANALYSIS_COMPLETE', 'A', 3, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_QUEUE', 'SAMP_ANALYSIS_PENDING', 'A', 5, 'SampHasPendingTest', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_QUEUE', 'SAMP_DELETED', 'M', 0, '', 'SAMPDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_INVOICE_REJECTED', 'SAMP_COMPLETED', 'M', 0, '', 'SAMPINACTIVATE', 'DEFAULT WITH AUTHENTICATION', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_REJECTED', 'SAMP_ANALYSIS_COMPLETE', 'A', 3, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_REJECTED', 'SAMP_ANALYSIS_PENDING', 'A', 5, 'SampHasPendingTest', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICE_REJECTED', 'SAMP_DELETED', 'M', 0, '', 'SAMPDELETE', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_INVOICED', 'SAMP_COMPLETED', 'A', 0, '', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICED', 'SAMP_ANALYSIS_COMPLETE', 'A', 3, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_INVOICED', 'SAMP_ANALYSIS_PENDING', 'A', 5, 'SampHasPendingTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'SAMP_COMPLETED', 'SAMP_ANALYSIS_COMPLETE', 'A', 3, 'SampHasNotValidatedAnalysis AND NOT (SampDoNotValidate OR SampAutoValidated)', '', '', '', '', '')"
                ,"(0, 'SAMPLE', 'SAMP_COMPLETED', 'SAMP_ANALYSIS_PENDING', 'A', 5, 'SampHasPendingTest', '', '', '', '', '')"

                ,"(0, 'SAMPLE', 'ANY_STATE', 'SAMP_RETIRED', 'M', 0, '', 'SAMPSOFTDELETE', '', '', '', '')"
            };

            // Deletes every SAMPLE transition first, so rows from an earlier configuration do not
            // remain beside the new set; other object types are untouched.
            string sql = "DELETE FROM STATETRANSITIONS WHERE OBJECTTYPE = 'SAMPLE'";
            database.ExecuteNonQuery(transaction, CommandType.Text, sql);

            // One INSERT per tuple, all on the shared transaction. The ManualESignDialog value
            // 'DEFAULT WITH AUTHENTICATION' on many manual rows is one of the two modes for which
            // SignDialogManager records the user id entered in the dialog. Three automatic rows
            // leaving SAMP_ANALYSIS_COMPLETE set NotifyType to ADD_TO_VALIDATION_LOG; no row sets
            // NotifyTarget or Comments.
            foreach (string sqlValue in sqlValues)
            {
                // The tuple is appended to a fixed column list, so any edited tuple must keep
                // twelve values in this order.
                sql = "INSERT INTO STATETRANSITIONS(TempRowOrder, ObjectType, StartState, EndState, TransMode, AutoPriority, AutoRules, ManualPrivs, ManualESignDialog, NotifyType, NotifyTarget, Comments) VALUES " + sqlValue;
                database.ExecuteNonQuery(transaction, CommandType.Text, sql);
            }
        }

        /// <summary>
        /// Reset state for sample
        /// </summary>
        private void ResetStates(Database database, DbTransaction transaction, bool isOracle)
        {
            // Tuples in the column order StateName, StateType, StateDescr, ObjectType, Active,
            // Color, SortOrder, SSTATUS, PSSTATUS. Every TRANSIENT state (RECEIVED,
            // ANALYSIS_COMPLETE, VALIDATED, REPORTED, INVOICED) has an automatic transition with
            // priority 0 and no rule in ResetTransitions; RETIRED and DELETED have type RETIRED.
            // SSTATUS letters and PSSTATUS strings are keys of StatusHelper's tables, for example
            // '1.5' for Collected and 'I' for Incomplete. SortOrder runs 0, then 2 to 20.
            // 'ANY_STATE', used as a start state, is not one of these names.
            List<string> sqlValues = new List<string>
            {
                "('NULL', 'NULL', 'Sample Recorded', 'SAMPLE', -1, -2500135, 0, 'B', '0')",
                "('SAMP_NOT_READY', 'PERSISTED', 'Not Ready', 'SAMPLE', -1, -3684409, 2, 'B', '0')",
                "('SAMP_READY_TO_COLLECT', 'PERSISTED', 'Ready to Collect', 'SAMPLE', -1, -16733492, 3, 'B', '1')",
                "('SAMP_COLLECTED', 'PERSISTED', 'Collected', 'SAMPLE', -1, -16737291, 4, 'B', '1.5')",
                "('SAMP_NOT_COLLECTED', 'PERSISTED', 'Not Collected', 'SAMPLE', -1, -633232, 5, 'B', '1.7')",
                "('SAMP_IN_TRANSIT', 'PERSISTED', 'In Transit', 'SAMPLE', -1, -13404161, 6, 'B', '1.8')",
                "('SAMP_RECEIVED', 'TRANSIENT', 'Received', 'SAMPLE', -1, -997376, 7, 'B', '1.8')",
                "('SAMP_ANALYSIS_PENDING', 'PERSISTED', 'Waiting for Analyses', 'SAMPLE', -1, -1007616, 8, 'I', '2')",
                "('SAMP_ANALYSIS_COMPLETE', 'TRANSIENT', 'Analyses completed', 'SAMPLE', -1, -772956, 9, 'C', '3')",
                "('SAMP_VALIDATE_QUEUE', 'PERSISTED', 'Waiting for Validation', 'SAMPLE', -1, -36339, 10, 'C', '3')",
                "('SAMP_VALIDATED', 'TRANSIENT', 'Validation Completed', 'SAMPLE', -1, -1831708, 11, 'V', '4')",
                "('SAMP_REPORT_QUEUE', 'PERSISTED', 'Waiting for Report', 'SAMPLE', -1, -9394176, 12, 'V', '4')",
                "('SAMP_REPORTED', 'TRANSIENT', 'Report Completed', 'SAMPLE', -1, -4450573, 13, 'V', '4')",
                "('SAMP_REPORT_REJECTED', 'PERSISTED', 'Report Rejected', 'SAMPLE', -1, -705203, 14, 'V', '5')",
                "('SAMP_INVOICE_QUEUE', 'PERSISTED', 'Waiting for Invoice', 'SAMPLE', -1, -16732899, 15, 'R', '5.5')",
                "('SAMP_INVOICED', 'TRANSIENT', 'Invoice Completed', 'SAMPLE', -1, -6148108, 16, 'B', '6')",
                "('SAMP_INVOICE_REJECTED', 'PERSISTED', 'Invoice Rejected', 'SAMPLE', -1, -914163, 17, 'B', '7')",
                "('SAMP_COMPLETED', 'PERSISTED', 'Completed', 'SAMPLE', -1, -16734082, 18, 'B', '99')",
                "('SAMP_RETIRED', 'RETIRED', 'Retired', 'SAMPLE', -1, -4868683, 19, 'B', '99')",
                "('SAMP_DELETED', 'RETIRED', 'Deleted', 'SAMPLE', -1, -6052957, 20, 'B', '99')"
            };

            // Cleared in the same transaction as the transitions, so if any state insert fails,
            // the transition rows deleted earlier come back on rollback as well.
            string sql = "DELETE FROM STATEMASTER WHERE OBJECTTYPE = 'SAMPLE'";
            database.ExecuteNonQuery(transaction, CommandType.Text, sql);

            // Both prefixes list the same columns in the same order, so one set of tuples serves
            // both; the Oracle form writes names in upper case and double-quotes COLOR, while the
            // other uses mixed case with a bare Color.
            string prefixSql = isOracle ? "INSERT INTO STATEMASTER(STATENAME, STATETYPE, STATEDESCR, OBJECTTYPE, ACTIVE, \"COLOR\", SORTORDER, SSTATUS, PSSTATUS) VALUES " : "INSERT INTO STATEMASTER(StateName, StateType, StateDescr, ObjectType, Active, Color, SortOrder, SSTATUS, PSSTATUS) VALUES ";
            foreach (string sqlValue in sqlValues)
            {
                // Each row is a separate command; a failure stops the loop and the exception
                // reaches Execute's catch.
                sql = prefixSql + sqlValue;
                database.ExecuteNonQuery(transaction, CommandType.Text, sql);
            }
        }

        #endregion
    }
}
