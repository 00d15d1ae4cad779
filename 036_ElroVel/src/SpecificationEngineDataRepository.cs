/*
 * Caches the SPECMASTER table and the USE_62_PLATFORM row of SYSMGR in one process-wide DataSet,
 * so SpecEngine can read the setting without a query. Instance creates the single object lazily
 * under a lock, and LoadSpecificationDataRepository runs the two queries. AddTableToDataSet then
 * renames each result and either copies it in or refills the existing table, holding a second lock
 * while it changes the DataSet. Until a load has run, the DataSet is empty and readers fall back
 * to the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace ElroVel
{
    public class SpecificationEngineDataRepository
    {
        private SpecificationEngineDataRepository()
        {
            TheSpecificationDataRepository = new DataSet();
        }

        public DataSet TheSpecificationDataRepository
        {
            get;
            private set;
        }

        static SpecificationEngineDataRepository theSpecificationEngineDataRepository = null;
        static object instanceLock = new object();
        static object locker = new object();

        public static SpecificationEngineDataRepository Instance()
        {
            // The unlocked check skips locking once the instance exists; the check inside the lock
            // stops two threads that both saw null from each creating an instance.
            if (theSpecificationEngineDataRepository == null)
            {
                lock (instanceLock)
                {
                    if (theSpecificationEngineDataRepository == null)
                    {
                        theSpecificationEngineDataRepository = new SpecificationEngineDataRepository();
                    }
                }
            }

            return theSpecificationEngineDataRepository;
        }

        /// <summary>
        /// Can be called again to refresh; existing tables are cleared and the new rows merged into
        /// them.
        /// </summary>
        public void LoadSpecificationDataRepository(Database theConnection)
        {
            try
            {
                // Any query failure propagates unchanged; if the SYSMGR query fails, the
                // SPECMASTER table already refreshed stays in place.
                StringBuilder szFinalSQL = new StringBuilder();

                szFinalSQL.Length = 0;
                szFinalSQL.Append(@"SELECT * FROM SPECMASTER");

                using (DataSet dsTemp = theConnection.ExecuteDataSet
                    (CommandType.Text, szFinalSQL.ToString()))
                {
                    AddTableToDataSet("SPECMASTER", dsTemp);
                }

                szFinalSQL.Length = 0;
                szFinalSQL.Append(@"SELECT * FROM SYSMGR WHERE SYSMGROPT IN ('USE_62_PLATFORM')");

                using (DataSet dsTemp = theConnection.ExecuteDataSet
                    (CommandType.Text, szFinalSQL.ToString()))
                {
                    AddTableToDataSet("SYSMGR", dsTemp);
                }
            }
            catch
            {
                throw;
            }
        }

        private void AddTableToDataSet(string tableName, DataSet dsTemp)
        {
            try
            {
                Monitor.Enter(locker);

                // Renaming makes the table match the key used by Contains below and by readers
                // such as SpecEngine.
                dsTemp.Tables[0].TableName = tableName;

                if (TheSpecificationDataRepository.Tables.Contains(tableName))
                {
                    // Merge with preserveChanges true; without a primary key on the table, the
                    // merged rows are added rather than matched, so the old rows are cleared
                    // first.
                    TheSpecificationDataRepository.Tables[tableName].Clear();
                    TheSpecificationDataRepository.Tables[tableName].Merge(dsTemp.Tables[0], true);
                }
                else
                {
                    // A copy is added because a DataTable can belong to only one DataSet, and
                    // adding the table still owned by dsTemp would throw.
                    TheSpecificationDataRepository.Tables.Add(dsTemp.Tables[0].Copy());
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Released in finally so a failed merge or add does not leave the lock held.
                Monitor.Exit(locker);
            }
        }
    }
}
