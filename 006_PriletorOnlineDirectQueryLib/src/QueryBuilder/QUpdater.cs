/*
 * Collects column values for a write to one table and picks the statement in ToString. When
 * IdentityKey is set it builds an insert that returns the identity; otherwise the MergeType flags
 * choose update-or-insert, insert or update. Values go through QueryUtils.Param into the shared
 * DynamicParameters, and each dictionary maps a column to its SQL text.
 */
using Dapper;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    [DebuggerDisplay("TableName = {TableName}")]
    public class QUpdater
    {
        protected readonly DynamicParameters DynamicParameters;
        protected readonly bool IsOracle;
        protected readonly string TableName;
        protected readonly string IdentityKey;
        private readonly MergeType _mergeType;
        /// <summary>
        /// Changes serve both insert and update, Inserts serve only insert, and Keys match the
        /// rows.
        /// </summary>
        private readonly IDictionary<string, string> Changes = new Dictionary<string, string>();
        private readonly IDictionary<string, string> Inserts = new Dictionary<string, string>();
        private readonly IDictionary<string, string> Keys = new Dictionary<string, string>();

        public QUpdater(Dapper.DynamicParameters dynamicParameters, bool isOracle, string tableName, DirectQueryLib.Enums.MergeType mergeType = MergeType.Insert | MergeType.Update, string identityKey = null)
        {
            this.DynamicParameters = dynamicParameters;
            this.IsOracle=isOracle;
            TableName=tableName;
            IdentityKey=identityKey;
            _mergeType=mergeType;
        }

        public override string ToString()
        {
            // IdentityKey is checked first, so it overrides _mergeType. For inserts, Changes and
            // Inserts are merged; ToDictionary throws if a column appears in both with different
            // text.
            if (!string.IsNullOrEmpty(IdentityKey))
            {
                return QueryUtils.InsertAndReturnIdentity(TableName, Changes.Union(Inserts).ToDictionary(x => x.Key, x => x.Value), IdentityKey, IsOracle);
            }
            if (_mergeType == (MergeType.Insert | MergeType.Update))
            {
                return QueryUtils.UpdateOrInsert(TableName, Changes, Changes.Union(Inserts).ToDictionary(x => x.Key, x => x.Value), Keys, IsOracle);
            }
            if (_mergeType == MergeType.Insert)
            {
                return QueryUtils.Insert(TableName, Changes.Union(Inserts).ToDictionary(x => x.Key, x => x.Value));
            }
            if (_mergeType == MergeType.Update)
            {
                return QueryUtils.Update(TableName, Changes, Keys, IsOracle);
            }
            // Any other flag combination yields an empty string.
            return string.Empty;
        }

        public void AddChange(string columnName, object value, bool insertOnly = false, bool isKey = false)
        {
            // With isKey the same parameter text also goes into Keys, so the value is registered
            // once but used both as a written value and in the key match.
            string param = QueryUtils.Param(DynamicParameters, columnName, value, IsOracle, true);
            AddExpression(columnName, param, insertOnly);
            if (isKey)
            {
                AddKeyExpression(columnName, param);
            }
        }

        public void AddExpression(string columnName, string expression, bool insertOnly = false)
        {
            if (insertOnly)
            {
                Inserts.Add(columnName, expression);
                return;
            }
            // Dictionary.Add throws on a repeated column name within the same dictionary.
            Changes.Add(columnName, expression);
        }

        public string AddKey(string columnName, object value)
        {
            string param = QueryUtils.Param(DynamicParameters, columnName, value, IsOracle, true);
            Keys.Add(columnName, param);
            return param;
        }

        public void AddKeyExpression(string columnName, string expression)
        {
            Keys.Add(columnName, expression);
        }

        public bool HasChanges()
        {
            // Insert-only values are not counted.
            return Changes.Count > 0;
        }
    }
}
