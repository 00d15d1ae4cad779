/*
 * Adds a QA/QC batch condition from the list the user picked under the log-batch key of
 * AdditionalFilter. Samples are tested with EXISTS subqueries on BATSAMPS joined to BATHEAD,
 * correlated on SAMPNO of the main table alias, "main" by default. The condition is joined by AND
 * with sibling filters. It is left out when the key is absent or the list is empty.
 */
using System.Collections.Generic;
using System.Linq;

using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.Tiles;

using Dapper;

using Newtonsoft.Json.Linq;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters
{
    public class AdditionalQaqcBatchFilter : QFilter
    {
        private readonly string mainTableAlias;
        private readonly ISamplePageEngine ParamObject;

        public AdditionalQaqcBatchFilter(ISamplePageEngine paramObject, DynamicParameters dynamicParameters, bool isOracle, string alias = "main") : base(dynamicParameters, isOracle, QJumper.And)
        {
            ParamObject = paramObject;
            mainTableAlias = alias;
        }

        public override string ToString()
        {
            PrepareFilter();

            return base.ToString();
        }

        private void PrepareFilter()
        {
            string additionalFilterKey = ExplorerCustomField.LogBatch.GetTitle();
            if (ParamObject.AdditionalFilter != null && ParamObject.AdditionalFilter.ContainsKey(additionalFilterKey))
            {
                // The entry is read as a JSON array of values taken as strings. A null or empty
                // entry stands for "no batch".
                IEnumerable<string> filterValues = ((JArray) ParamObject.AdditionalFilter[additionalFilterKey]).Select(x => (string) ((JValue) x).Value);
                IEnumerable<string> notNullFilterValues = filterValues.Where(v => !string.IsNullOrEmpty(v));
                // Null entries are found by comparing counts. For ["B1", null], 2 differs from 1,
                // so the no-batch branch is added.
                bool nullValueIncluded = filterValues.Count() != notNullFilterValues.Count();
                // With both kinds of entry, the two conditions are joined by OR, so a sample must
                // be in a listed batch or in no batch.
                string batchExpression = null;
                if (notNullFilterValues.Any())
                {
                    // All non-empty names are bound together as one list parameter for the IN
                    // clause. With ["B1", "B2"], a sample matches if it has a row in either batch.
                    string batchesParamName = QueryUtils.Param(DynamicParameters, additionalFilterKey, notNullFilterValues, IsOracle);
                    batchExpression = $"EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {mainTableAlias}.SAMPNO AND bs.BATNAME IN {batchesParamName})";
                }

                if (nullValueIncluded)
                {
                    string noBatchExpression = $"NOT EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {mainTableAlias}.SAMPNO)";
                    batchExpression = batchExpression == null ? noBatchExpression : $"({batchExpression} OR {noBatchExpression})";
                }

                if (batchExpression != null)
                {
                    AddExpression(batchExpression);
                }
            }
        }
    }
}
