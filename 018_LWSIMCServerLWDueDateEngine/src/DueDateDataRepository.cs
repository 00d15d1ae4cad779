/*
 * Holds one process-wide DataSet of due-date reference data: holiday dates, working-day time rows
 * and one SYSMGR option row. Callers get the shared object through Instance and then call
 * LoadDueDateRepositoryData. That method runs three queries in turn and copies each first result
 * table into the store under a fixed name. A name already present is skipped, so loading again
 * adds nothing new. Query failures are logged with their SQL and rethrown.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Data;
using JalvoNix;

namespace LWSIMCServer.LWDueDateEngine
{
    public class DueDateDataRepository
    {
        private static DueDateDataRepository theDueDateDataRepository = null;
        private static Object instanceLock = new Object();
        private static Object locker = new Object();
        public DataSet TheDueDateDataStore { get; private set; }
        private DueDateDataRepository()
        {
            TheDueDateDataStore = new DataSet();
        }
        public static DueDateDataRepository Instance()
        {
            // The outer check skips the lock once the object exists, and the inner check stops two
            // threads that both saw null from creating two objects.
            if (theDueDateDataRepository == null)
                lock (instanceLock)
                    if (theDueDateDataRepository == null)
                        theDueDateDataRepository = new DueDateDataRepository();
            return theDueDateDataRepository;
        }
        public void LoadDueDateRepositoryData(Database theConnection, UserInfo uInfo)
        {
            try
            {
                StringBuilder strSQL = new StringBuilder();
                strSQL.Length = 0;
                strSQL.Append("SELECT HOLIDAY_DATE FROM HOLIDAYS");
                ExecuteQuery(theConnection, uInfo, strSQL.ToString(), "HOLIDAYS");
                strSQL.Length = 0;
                strSQL.Append("SELECT * FROM WORKINGDAYTIME");
                ExecuteQuery(theConnection, uInfo, strSQL.ToString(), "WORKINGDAYTIME");
                strSQL.Length = 0;
                strSQL.Append("SELECT * FROM SYSMGR WHERE SYSMGROPT = 'SEQUENTIAL_ANALYSIS_DUEDATE_RECALC'");
                ExecuteQuery(theConnection, uInfo, strSQL.ToString(), "SYSMGR");
            }
            catch
            {
                throw;
            }
        }
        private void ExecuteQuery(Database theConnection, UserInfo uInfo, string query, string tableName)
        {
            try
            {
                // The query text is adapted to the user's database type before it runs.
                var sqlCMD = theConnection.GetSqlStringCommand(CommonFunctions.GetCommandString(query, uInfo.DatabaseType));
                // This is 3600 seconds, a one-hour limit per query.
                sqlCMD.CommandTimeout = 3600;
                sqlCMD.CommandType = System.Data.CommandType.Text;

                using (DataSet dsTemp = theConnection.ExecuteDataSet(sqlCMD))
                {
                    AddTableToDataSet(tableName, dsTemp);
                }
            }
            catch (Exception ex)
            {
                // Rebuilds the same command string so the logged exception carries the SQL that
                // failed.
                CommonSIMCFunctions.SetLastSQLCauseException(ref ex, CommonFunctions.GetCommandString(query, uInfo.DatabaseType));
                CommonFunctions.LogErrorToDB(ex);
                throw;
            }
        }
        private void AddTableToDataSet(string tableName, DataSet dsTemp)
        {
            try
            {
                // The lock keeps the Contains check and the Add together, so concurrent loads
                // cannot both add the same table name.
                Monitor.Enter(locker);
                dsTemp.Tables[0].TableName = tableName;
                if (!(TheDueDateDataStore.Tables.Contains(tableName)))
                    TheDueDateDataStore.Tables.Add(dsTemp.Tables[0].Copy());
            }
            catch
            {
                throw;
            }
            finally
            {
                Monitor.Exit(locker);
            }
        }
    }
}
