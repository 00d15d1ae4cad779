/*
 * Adds a QA/QC batch condition from the log-batch entry of ContextFilter. The entry is a JSON
 * object read as a NullFilterable of string with a Value text and an IsNull flag. A value keeps
 * samples having a BATSAMPS row joined to BATHEAD whose BATNAME starts with that text, using
 * QueryUtils.Like with upper-casing. IsNull keeps samples with no such row. Both are correlated on
 * SAMPNO of the main alias. The condition is left out when the key is missing, deserialization
 * returns null, or neither part is set.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.Tiles;

using Dapper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters
{
    public class ContextQaqcBatchFilter : QFilter
    {
        private readonly string mainTableAlias;
        private readonly ISamplePageEngine ParamObject;

        public ContextQaqcBatchFilter(ISamplePageEngine paramObject, DynamicParameters dynamicParameters, bool isOracle, string alias = "main") : base(dynamicParameters, isOracle, QJumper.And)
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
            string key = ExplorerCustomField.LogBatch.GetTitle();
            if (ParamObject.ContextFilter != null && ParamObject.ContextFilter.ContainsKey(key))
            {
                // The entry is turned back into JSON text and deserialized into the typed model,
                // so its properties can be read by name.
                string filterValueJson = ((JObject) ParamObject.ContextFilter[key]).ToString();
                NullFilterable<string> filterModel = JsonConvert.DeserializeObject<NullFilterable<string>>(filterValueJson);
                if (filterModel != null)
                {
                    string batchExpression = null;
                    if (!string.IsNullOrEmpty(filterModel.Value))
                    {
                        // A vacant parameter name is taken first and passed with the value to
                        // QueryUtils.Like, which builds the prefix comparison on bs.BATNAME.
                        string paramName = QueryUtils.GetVacantParamName(DynamicParameters, key, filterModel.Value, IsOracle);
                        batchExpression = $"EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {mainTableAlias}.SAMPNO AND {QueryUtils.Like(DynamicParameters, paramName, "bs.BATNAME", filterModel.Value, IsOracle, startsOnly: true, toUpper: true)})";
                    }

                    // IsNull adds a no-batch condition, joined by OR with the value condition when
                    // both are set.
                    if (filterModel.IsNull)
                    {
                        string nullExpression = $"NOT EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {mainTableAlias}.SAMPNO)";
                        batchExpression = batchExpression == null ? nullExpression : $"({batchExpression} OR {nullExpression})";
                    }

                    if (batchExpression != null)
                    {
                        AddExpression(batchExpression);
                    }
                }
            }
        }
    }
}
