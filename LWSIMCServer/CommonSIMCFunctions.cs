using System;

namespace LWSIMCServer
{
    /// <summary>
    /// Helpers shared by the SIMC server engines.
    /// </summary>
    public static class CommonSIMCFunctions
    {
        /// <summary>
        /// Records the SQL that caused the exception under Data["LASTSQL"], as the other engines
        /// do; a LASTSQL already set by an inner call is kept.
        /// </summary>
        public static void SetLastSQLCauseException(ref Exception ex, string sql)
        {
            if (!ex.Data.Contains("LASTSQL"))
            {
                ex.Data.Add("LASTSQL", sql);
            }
            else if (ex.Data["LASTSQL"] == null)
            {
                ex.Data["LASTSQL"] = sql;
            }
        }
    }
}
