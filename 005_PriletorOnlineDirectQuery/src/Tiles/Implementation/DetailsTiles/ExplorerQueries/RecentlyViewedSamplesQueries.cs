/*
 * Query builders for the samples a user viewed last and the samples viewed most. Each outer
 * builder wraps an inner one that reads a viewed-objects table and keeps sample rows that pass the
 * ownership SQL. The inner builder numbers those rows with ROW_NUMBER, by ViewedOn or ViewsCount
 * descending. The outer builder keeps rows whose number is within a configured limit. The
 * ownership SQL refers to @UserId by name, so the caller's parameters must hold a value for it.
 */
using Dapper;

using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    public class LastViewedSamples : QBuilder
    {
        public const string SourceAliase = "recent";

        public LastViewedSamples(DynamicParameters dynamicParameters, bool isOracle, int? userId) : base(dynamicParameters, isOracle)
        {
            AddSelect(SourceAliase + ".*");

            QBuilder lastViewedSamplesUnion = new LastViewedSamplesAndPSSchedules(dynamicParameters, isOracle, userId);
            QSource lastViewedSamples = AddSource(lastViewedSamplesUnion, SourceAliase);
            // The limit is written into the SQL as a number. RN counts from 1, so a limit of 10
            // keeps the ten latest views.
            GetFilter().AddExpression($"{SourceAliase}.RN <= {ConfigurationConstants.LastViewedObjectsLimit}");
        }

        public class LastViewedSamplesAndPSSchedules : QBuilder
        {
            public const string SourceAliase = "lst";

            public LastViewedSamplesAndPSSchedules(DynamicParameters dynamicParameters, bool isOracle, int? userId) : base(dynamicParameters, isOracle)
            {
                QSource lastViewedSource = AddSource("CIM_LastViewedObjects", SourceAliase);
                lastViewedSource.GetField("ObjectId").Select();
                lastViewedSource.GetField("ObjectStringId").Select();
                lastViewedSource.GetField("ViewedOn").Select();
                // ROW_NUMBER is computed after the WHERE conditions, so RN ranks only this user's
                // sample rows that pass ownership.
                AddSelect("ROW_NUMBER() OVER (ORDER BY lst.ViewedOn DESC) AS RN");

                QField objectTypeField = lastViewedSource.GetField("ObjectType");
                QFilter filter = GetFilter();
                filter.AddEqual(objectTypeField, EntityType.Sample.GetTitle());

                // The ownership SQL is generated with SAMPNO and OWNER columns. It is rewritten to
                // this table's ObjectStringId and SOWNER.
                filter.AddExpression(OwnershipsQGen.GetSmpOwnSql(SourceAliase, "@UserId").Replace("lst.SAMPNO", "lst.ObjectStringId").Replace("lst.OWNER", "lst.SOWNER"));
                QField userIdField = lastViewedSource.GetField("UserId");
                filter.AddEqual(userIdField, userId);
            }
        }
    }

    public class TopViewedSamples : QBuilder
    {
        public const string SourceAliase = "top2";

        public TopViewedSamples(DynamicParameters dynamicParameters, bool isOracle) : base(dynamicParameters, isOracle)
        {
            // Only three named columns are selected, so RN does not reach the outer result.
            AddSelect(SourceAliase + ".ObjectId");
            AddSelect(SourceAliase + ".ObjectStringId");
            AddSelect(SourceAliase + ".ViewsCount");

            QBuilder topViewedSamplesUnion = new AllTopViewedSamples(dynamicParameters, isOracle);

            QSource topViewedSamples = AddSource(topViewedSamplesUnion, SourceAliase);
            GetFilter().AddExpression($"{SourceAliase}.RN <= {ConfigurationConstants.TopViewedObjectsLimit}");
        }

        private class AllTopViewedSamples : QBuilder
        {
            public const string SourceAliase = "top1";

            public AllTopViewedSamples(DynamicParameters dynamicParameters, bool isOracle) : base(dynamicParameters, isOracle)
            {
                AddSelect("ROW_NUMBER() OVER (ORDER BY top1.ViewsCount DESC) AS RN");
                AddSelect("top1.*");

                AddSource("CIM_TopViewedObjects", SourceAliase);
                var filter = GetFilter();
                // The object type is written into the SQL as a quoted literal here, while the
                // last-viewed query uses AddEqual.
                filter.AddExpression("top1.ObjectType = '" + EntityType.Sample.GetTitle() + "'");

                // Unlike the last-viewed query, no user condition is added, so only the ownership
                // condition narrows the ranked rows.
                filter.AddExpression(OwnershipsQGen.GetSmpOwnSql(SourceAliase, "@UserId").Replace("top1.SAMPNO", "top1.ObjectStringId").Replace("top1.OWNER", "top1.SOWNER"));
            }
        }
    }
}
