/*
 * Builds a one-column table of distinct values for a named column of a DataTable. Rows are read in
 * order sorted by that column. For a value containing '|', only the text before the first '|' is
 * kept. A value is added only when it differs, ignoring case, from the value added just before it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    /// <summary>
    ///     This contain some Common helper methods.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Get Distinct values from a datatable
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="sourceTable"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DataTable SelectDistinct(string tableName, DataTable sourceTable, string fieldName)
        {
            // The result table takes the caller's table name and the source column's data type. If
            // the source has no column named fieldName, indexing it gives null and this line
            // throws.
            DataTable dt = new DataTable(tableName);
            dt.Columns.Add(fieldName, sourceTable.Columns[fieldName].DataType);

            string lastValue = "";
            // The empty filter selects every row and the second argument sorts by fieldName, so
            // equal values arrive next to each other.
            foreach (DataRow dr in sourceTable.Select("", fieldName))
            {
                if (!dr[fieldName].ToString().Contains("|"))
                {
                    // Duplicates are dropped only against the last added value. For example,
                    // consecutive rows "Red|1" and then "RED" produce the single row "Red".
                    if (!columnEqual(lastValue, dr[fieldName].ToString()))
                    {
                        lastValue = dr[fieldName].ToString();
                        dt.Rows.Add(new object[] { lastValue });
                    }
                }
                else
                {
                    string[] strColValue = dr[fieldName].ToString().Split('|');
                    if (!columnEqual(lastValue, strColValue[0].ToString()))
                    {
                        lastValue = strColValue[0].ToString();
                        dt.Rows.Add(new object[] { lastValue });
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Compares two values as equal after both are upper-cased.
        /// </summary>
        private static bool columnEqual(string a, string b)
        {
            if (a.ToUpper() == b.ToUpper())
            {
                return true;
            }
            return false;
        }
    }
}
