/*
 * Groups flat analysis rows into sync models keyed by sample number, and picks a .NET type name
 * for a user field's column type. Rows are split first by the sample-number column and then by the
 * analysis-code column, and each inner grouping goes to SampleConverter to build the models for
 * that sample.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class AnalysisConverter
    {
        public static IDictionary<string, IEnumerable<AnalysisSyncModel>> ToAnalysisSyncModel(
            this IEnumerable<IDictionary<string, object>> analysesData,
            FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var data = new Dictionary<string, IEnumerable<AnalysisSyncModel>>();
            // Column names come from the query aliases in AnalysisMapping, so every row must hold
            // both the sample-number and analysis-code keys or the dictionary indexer throws.
            var commonGroups = analysesData.GroupBy(
                a => a[AnalysisMapping.Map[AnalysisField.Sampno].QueryAlias]);

            foreach (var od in commonGroups)
            {
                var grouped = od.GroupBy(x => x[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias]);
                // The group key is cast to string; Add cannot meet a duplicate here because
                // GroupBy yields each key once.
                data.Add((string)od.Key, SampleConverter.ToAnalysisSyncModel(grouped, mappingDirection));
            }

            return data;
        }

        /// <summary>
        /// The .NET type name for a column's data type title, for a user field that has no value
        /// to take the type from; an unknown title is text.
        /// </summary>
        public static string AppropriateJointType(string dataType)
        {
            if (!EnumUtils.TryGetByTitle(dataType, out ColumnType columnType))
            {
                columnType = ColumnType.Undefined;
            }

            switch (columnType.ToJointType())
            {
                case JointType.Date:
                    return typeof(System.DateTime).FullName;
                case JointType.Boolean:
                    return typeof(bool).FullName;
                case JointType.Real:
                    return typeof(double).FullName;
                default:
                    return typeof(string).FullName;
            }
        }
    }
}
