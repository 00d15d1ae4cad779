/*
 * Builds one INSERT statement for the analysis table from a dictionary of web field names and
 * values, binding each value through the shared Dapper parameter set. Each key is translated to an
 * analysis field and then to its column name through one field mapping. The modifying user, the
 * modification date in the given time-zone offset, and the HSEC value are appended after the
 * mapped fields.
 */
using Dapper;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using System.Collections.Generic;

namespace Priletor.Online.DirectQuery.Utils
{
    public static class AnalysesQueryGenerator
    {
        public static string GenerateInsertScript(DynamicParameters dynamicParameters, IDictionary<string, object> fieldValues, long hsec, string userName, bool isOracle, int timeZoneInMinutes, FieldMapping<AnalysisField> analysisMapper = null)
        {
            // A null or empty dictionary returns null instead of a statement, so callers must
            // check the result before using it.
            if (fieldValues != null && fieldValues.Count > 0)
            {
                // Build Query
                QUpdater queryAnalysis = new QUpdater(dynamicParameters, isOracle, ExplorerTable.Analysis.GetTitle(), MergeType.Insert);
                // When no mapper is supplied, a default one is built on every call. It translates
                // web names to column names over the analysis map.
                analysisMapper = analysisMapper ?? new FieldMapping<AnalysisField>(FieldMapType.WebName, FieldMapType.ColumnName, AnalysisMapping.Map);

                // Main Analysis Table
                foreach (KeyValuePair<string, object> fieldValue in fieldValues)
                {
                    // The mapper is indexed twice. It is indexed by web name here to get the
                    // field, and by that field below to get the column name.
                    AnalysisField? propName = analysisMapper[fieldValue.Key];
                    // Keys with no mapping are skipped silently, and the comment field is never
                    // written to the results table.
                    if (propName.HasValue && propName != AnalysisField.Comment)
                    {
                        object value = fieldValue.Value;
                        queryAnalysis.AddChange(analysisMapper[propName.Value], value);
                    }
                }
                queryAnalysis.AddChange("AMODUSER", userName);
                // The date is added as an SQL expression rather than as a bound value, so the
                // database works it out at insert time.
                queryAnalysis.AddExpression("AMODDATE", isOracle
                    ? QueryUtils.GetCurrentDateInTimezone(timeZoneInMinutes, true)
                    : QueryUtils.GetCurrentDateInTimezone(timeZoneInMinutes, false));
                queryAnalysis.AddChange("HSEC", hsec);

                return queryAnalysis.ToString();
            }
            else
            {
                return null;
            }
        }
    }
}
