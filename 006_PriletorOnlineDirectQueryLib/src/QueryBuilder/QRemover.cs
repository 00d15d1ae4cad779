/*
 * Builds a DELETE statement for one table. AddKey and AddIn register values in the shared
 * DynamicParameters and record the column conditions, and ToString passes the table, keys and
 * extra expressions to QueryUtils.Delete.
 */
using Dapper;
using Priletor.Online.DirectQueryLib.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    [DebuggerDisplay("TableName = {TableName}")]
    public class QRemover
    {
        protected readonly DynamicParameters DynamicParameters;
        protected readonly bool IsOracle;
        protected readonly string TableName;
        /// <summary>
        /// Maps a column name to its parameter text; Dictionary.Add makes a second AddKey for the
        /// same column throw.
        /// </summary>
        private readonly IDictionary<string, string> Keys = new Dictionary<string, string>();
        private readonly IList<string> Expressions = new List<string>();

        public QRemover(Dapper.DynamicParameters dynamicParameters, bool isOracle, string tableName)
        {
            this.DynamicParameters = dynamicParameters;
            this.IsOracle=isOracle;
            TableName=tableName;
        }

        public override string ToString()
        {
            return QueryUtils.Delete(TableName, Keys, Expressions, IsOracle);
        }

        public string AddKey(string columnName, object value)
        {
            string param = QueryUtils.Param(DynamicParameters, columnName, value, IsOracle, true);
            Keys.Add(columnName, param);
            return param;
        }

        public void AddIn(string columnName, IEnumerable<object> values)
        {
            // null and the empty string are treated as one 'no value' case. Example: {null, 5, 7}
            // gives (NULLIF(col, '') IS NULL OR col IN <param>), while {null} alone gives only the
            // NULLIF test.
            if (values.Contains(null) || values.Contains(string.Empty))
            {
                values = values.Except(new string[] { null, string.Empty });
                if (values.Any())
                {
                    string listParam = QueryUtils.Param(DynamicParameters, columnName, values, IsOracle, true);
                    // The outer parentheses keep the OR grouped when it is combined with other
                    // conditions.
                    Expressions.Add("(NULLIF(" + columnName + ", '') IS NULL OR " + columnName + " IN " + listParam + ")");
                    return;
                }
                Expressions.Add("NULLIF(" + columnName + ", '') IS NULL");
                return;
            }
            string param = QueryUtils.Param(DynamicParameters, columnName, values, IsOracle, true);
            Expressions.Add(columnName + " IN " + param);
        }
    }
}
