using System.Collections.Generic;
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;

namespace Priletor.Online.DirectQuery.Utils
{
    public static class UserFieldsQueryGenerator
    {
        /// <summary>
        /// Returns null for null or empty input. Without insertOnly this uses MergeType.Insert | MergeType.Update, keyed
        /// on SAMPNO.
        /// </summary>
        public static string GenerateSaveScript(DynamicParameters dynamicParameters, string sampleId, IDictionary<string, object> userFields, long hSec, bool isOracle, bool insertOnly = false)
        {
            if (userFields == null || userFields.Count == 0)
                return null;

            var query = new QUpdater(dynamicParameters, isOracle, Enums.ExplorerTable.UserFields.GetTitle(), insertOnly ? MergeType.Insert : MergeType.Insert | MergeType.Update);

            foreach (var pair in userFields)
                query.AddChange(pair.Key, pair.Value);

            // This comes after the loop so that the given sampleId replaces any SAMPNO found
            // inside userFields.
            query.AddChange("SAMPNO", sampleId);                   // set sample id explicitly because user fields can come with its own sampno field
            query.AddChange("HSEC", hSec);
            query.AddKey("SAMPNO", sampleId);

            return query.ToString();
        }
    }
}
