/*
 * Builds a two-level SQL query that groups filtered sample rows and returns one row per group,
 * sorted and paged. An inner BaseExplorerQuery reads the DatamartFilterQuery result as "gr" and
 * adds joins and grouped columns that depend on the groupBy value: QA/QC batch, collection group,
 * log batch, or a plain column. That inner query also selects a sample count and a last-modified
 * date for each group. This builder then reads the inner query as "gr2", adds user initials,
 * filters on the aggregate columns, sorts, and wraps the result for totals and paging. The SQL is
 * assembled only when ToString is first called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Priletor.Online.Common.Constants;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Extensions;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    /// <summary>
    /// TInput carries the request: context and additional filters, checked groups, sort field and
    /// direction, and the include-total flag. The constraints allow any reference type with a
    /// public parameterless constructor that implements ISamplePageEngine.
    /// </summary>
    public class DatamartGroupQuery<TInput> : QBuilder
        where TInput : class, ISamplePageEngine, new()
    {
        /// <summary>
        /// Output aliases of the grouped query. groupValue holds the grouping key whatever groupBy
        /// is, and all three aliases are read back through gr2 for filtering and sorting.
        /// </summary>
        private const string FieldNameGroupValue = "groupValue";
        private const string FieldNameSamplesCount = "samplesCount";
        private const string FieldNameLastModified = "lastModified";
        /// <summary>
        /// Keys looked up in ContextFilter and AdditionalFilter. The filter loops also match them
        /// case-insensitively against FieldModel.FieldName to get a display mode and data type, so
        /// a key with no matching field model adds no filter.
        /// </summary>
        private const string FilterSkipOwnerships = "skipOwnerships";
        private const string FilterBatchName = "batchName";
        private const string FilterBatchNumber = "batchNumber";
        private const string FilterBatchTest = "batchTest";
        private const string FilterBatchDate = "batchDate";
        private const string FilterBatchUser = "batchUser";
        private const string FilterQaSample = "qaSample";
        /// <summary>
        /// collectionGroupId is also compared directly with groupBy to choose the collection-group
        /// branch, and it is one of that branch's allowed sort fields.
        /// </summary>
        private const string FilterCollectionGroupId = "collectionGroupId";
        private const string FilterCollectionGroupName = "collectionGroupName";
        private const string FilterCollectionGroupDescription = "collectionGroupDescription";
        private const string FilterCollectionGroupOwner = "collectionGroupOwner";
        private const string FilterCollectionGroupCreatedUser = "collectionGroupCreatedUser";
        private const string FilterCollectionGroupCreatedDate = "collectionGroupCreatedDate";
        private const string FilterCollectionGroupUpdatedDate = "collectionGroupUpdatedDate";
        private const string FilterCollectionGroupPendingSamples = "collectionGroupPendingSamples";
        private const string FilterCollectionGroupCollectedSamples = "collectionGroupCollectedSamples";
        private const string FilterCollectionGroupNotCollectedSamples = "collectionGroupNotCollectedSamples";
        private const string FilterCollectionGroupStatus = "collectionGroupStatus";
        private const string FilterCollectionGroupLogBatch = "collectionGroupLogBatch";

        private readonly string nullDateReplacement;

        /// <summary>
        /// Used only to build the inner DatamartFilterQuery.
        /// </summary>
        private readonly Priletor.Online.Common.Utils.IApplicationContext applicationContext;
        private readonly TInput paramObject;
        /// <summary>
        /// Field models for the page. The groupBy column must have an entry here, because its
        /// DisplayMode and DataType are read from the lookup result further down.
        /// </summary>
        protected readonly IEnumerable<FieldModel> fields;
        private readonly DynamicParameters dynamicParameters;
        private readonly bool isOracle;
        private readonly string groupBy;
        private readonly string tileQuery;
        /// <summary>
        /// Set once the query has been built, so that repeated ToString calls do not add the same
        /// parts again.
        /// </summary>
        private bool isQueryGenerated;

        /// <summary>
        /// The same DynamicParameters instance is passed to the base builder and later to both
        /// inner queries, so every level shares one parameter collection.
        /// </summary>
        public DatamartGroupQuery(
            Priletor.Online.Common.Utils.IApplicationContext applicationContext,
            TInput paramObject,
            IEnumerable<FieldModel> fields,
            DynamicParameters dynamicParameters,
            bool isOracle,
            string tileQuery,
            string groupBy)
            : base(dynamicParameters, isOracle)
        {
            this.applicationContext = applicationContext;
            this.fields = fields;
            this.paramObject = paramObject;
            this.dynamicParameters = dynamicParameters;
            this.isOracle = isOracle;
            this.groupBy = groupBy;
            this.tileQuery = tileQuery;
            nullDateReplacement = isOracle ? "DATE '1900-01-01'" : "'1900-01-01'";
        }

        /// <summary>
        /// The query is built through GenerateQuery on the first call only, so later calls do not
        /// add the sources, selects and filters again.
        /// </summary>
        public override string ToString()
        {
            if (!isQueryGenerated)
            {
                GenerateQuery();
                isQueryGenerated = true;
            }
            // Returns the base builder's SQL text, made from the sources, selects and filters that
            // GenerateQuery added.
            return base.ToString();
        }

        #region Generate Query

        private void GenerateQuery()
        {
            // Inner, grouped level of the query; this instance becomes the outer level and reads
            // it as gr2.
            var query = new BaseExplorerQuery(dynamicParameters, isOracle);
            var skipOwnerships = false;

            if (paramObject.ContextFilter != null &&
                paramObject.ContextFilter.ContainsKey(FilterSkipOwnerships))
            {
                // TryParse leaves skipOwnerships false when the value is null, empty or not a
                // boolean string such as "true" or "false".
                bool.TryParse(paramObject.ContextFilter[FilterSkipOwnerships]?.ToString() ?? "", out skipOwnerships);
            }

            // Filtered sample rows, built with the parsed skipOwnerships flag; every grouping
            // below reads from this source.
            var datamartSampleFilterQuery = new DatamartFilterQuery<TInput>(
                applicationContext,
                paramObject,
                fields,
                dynamicParameters,
                isOracle,
                tileQuery,
                false,
                skipOwnerships);

            // The alias gr is the name that the join conditions and select expressions below refer
            // to, such as gr.SAMPNO and gr.Modified.
            var source = query.AddSource(datamartSampleFilterQuery, "gr");

            // Only the fields of the chosen branch are assigned. groupBase is set in every branch,
            // and it is the column that the checked-group and batch-name filters act on.
            QField groupBase = null, batchName = null, batchNumber = null, batchTest = null,
                batchDate = null, batchUser = null, qaSample = null, collectionGroupId = null,
                collectionGroupName = null, collectionGroupDescription = null, collectionGroupOwner = null,
                collectionGroupCreatedUser = null, collectionGroupCreatedDate = null, collectionGroupUpdatedDate = null,
                collectionGroupPendingSamples = null, collectionGroupCollectedSamples = null, collectionGroupNotCollectedSamples = null,
                collectionGroupStatus = null, collectionGroupLogBatch = null;

            // QA/QC batch grouping. Each sample is left-joined to its batch rows, so a sample in
            // no batch falls into a group whose value is null, and a sample listed in two batches
            // is counted in both.
            if (groupBy == ExplorerCustomField.QaqcBatch.GetTitle())
            {
                var logBatchBatchSource = query.AddSource(
                    QJoin.Left,
                    "(SELECT bat.BSAMPNO, bHead.* FROM BATSAMPS bat INNER JOIN BATHEAD bHead ON bHead.BATNAME = bat.BATNAME)", "bat",
                    "gr.SAMPNO = bat.BSAMPNO"
                );

                // BATNAME is selected twice: once as the groupValue key and once under the
                // batch-name title, so the name also appears as an ordinary column.
                groupBase = logBatchBatchSource.GetField("BATNAME", FieldNameGroupValue).Select().Group();
                batchName = logBatchBatchSource.GetField("BATNAME", ExplorerCustomField.QaQcBatchName.GetTitle()).Select().Group();
                batchNumber = logBatchBatchSource.GetField("BATNUMB", ExplorerCustomField.QaQcBatchNumber.GetTitle(), false).Select().Group();
                batchTest = logBatchBatchSource.GetField("BATTEST", ExplorerCustomField.QaQcBatchTest.GetTitle()).Select().Group();
                batchDate = logBatchBatchSource.GetField("BATDATE", ExplorerCustomField.QaQcBatchDate.GetTitle(), false).Select().Group();
                batchUser = logBatchBatchSource.GetField("BATUSER", ExplorerCustomField.QaQcBatchUser.GetTitle()).Select().Group();
                qaSample = logBatchBatchSource.GetField("QASAMP", ExplorerCustomField.QaQcSample.GetTitle()).Select().Group();

                // Applies each batch filter that appears in either filter dictionary to the
                // matching joined batch column of the inner query.
                foreach (var item in new[]
                             {
                                 FilterBatchName, FilterBatchNumber, FilterBatchTest, FilterBatchDate, FilterBatchUser, FilterQaSample
                             })
                {
                    if ((paramObject.ContextFilter != null && paramObject.ContextFilter.ContainsKey(item)) ||
                        (paramObject.AdditionalFilter != null && paramObject.AdditionalFilter.ContainsKey(item)))
                    {
                        QField field = null;
                        switch (item)
                        {
                            case FilterBatchName:
                                field = batchName;
                                break;
                            case FilterBatchNumber:
                                field = batchNumber;
                                break;
                            case FilterBatchTest:
                                field = batchTest;
                                break;
                            case FilterBatchDate:
                                field = batchDate;
                                break;
                            case FilterBatchUser:
                                field = batchUser;
                                break;
                            case FilterQaSample:
                                field = qaSample;
                                break;
                            default:
                                continue;
                        }

                        // With no matching field model, no filter is added for this key, even if a
                        // value was sent.
                        var fieldModel = fields.FirstOrDefault(x =>
                            x.FieldName.Equals(item, StringComparison.InvariantCultureIgnoreCase));

                        if (fieldModel != null)
                        {
                            var displayMode = default(DisplayMode);
                            var columnType = default(ColumnType);
                            EnumUtils.TryGetByTitle(fieldModel.DisplayMode, out displayMode);
                            EnumUtils.TryGetByTitle(fieldModel.DataType, out columnType);

                            // When a key is in both dictionaries, two filters are added to the
                            // same field, one for each value.
                            if (paramObject.ContextFilter != null && paramObject.ContextFilter.ContainsKey(item))
                            {
                                query.Filter.AddFilter(field, displayMode, columnType, paramObject.ContextFilter[item]);
                            }

                            if (paramObject.AdditionalFilter != null && paramObject.AdditionalFilter.ContainsKey(item))
                            {
                                query.Filter.AddFilter(field, displayMode, columnType, paramObject.AdditionalFilter[item]);
                            }
                        }
                    }
                }
            }
            else if(groupBy == FilterCollectionGroupId)
            {
                // The derived table gives one row per grouped sample, with its group's columns and
                // the per-group counts from cgss, joined on gr.SAMPNO. CollectionGroupStatus is 3
                // when the group has samples and none of them has IsReviewed = 0. Otherwise it is
                // 0 when every sample is in one of the three pending states, 2 when none is, and 1
                // in between. Example: 4 samples, 1 of them unreviewed, 3 ready to collect and 1
                // collected give PendingCountForStatus 3 of 4, so status 1.
                var collectionGroupSamplesSource = query.AddSource(
                    QJoin.Left,
                    "(SELECT cgs.SAMPNO, cg.*, cgss.*,\r\n" +
                    "(CASE WHEN NOT EXISTS(select cgsi.SampNo from CIM_CollectionGroupSamples cgsi left join Sample s\r\n            " +
                    "on cgsi.SampNo = s.SAMPNO where cgsi.CollectionGroupId = cg.Id and s.IsReviewed = 0) \r\n            " +
                    "AND EXISTS(select SampNo from CIM_CollectionGroupSamples where CollectionGroupId = cg.Id)  THEN 3\r\n  " +
                    "ELSE CASE WHEN cgss.PendingCountForStatus = cgss.TotalCount THEN 0\r\n  " +
                    "ELSE CASE WHEN cgss.PendingCountForStatus = 0 THEN 2 ELSE 1 END END END) AS CollectionGroupStatus\r\n" +
                    "FROM CIM_CollectionGroupSamples cgs\r\n" +
                    "INNER JOIN CIM_CollectionGroups cg ON cgs.CollectionGroupId = cg.Id\r\n" +
                    "INNER JOIN (SELECT\r\n        " +
                    "cgs.CollectionGroupId,\r\n        " +
                    "sum(1) AS TotalCount,\r\n        " +
                    "sum(CASE WHEN s.CURRENT_STATE IN ('SAMP_READY_TO_COLLECT', 'NULL', 'SAMP_NOT_READY') THEN 1 ELSE 0 END) AS PendingCountForStatus,\r\n        " +
                    "sum(CASE WHEN s.CURRENT_STATE = 'SAMP_READY_TO_COLLECT' THEN 1 ELSE 0 END) AS PendingCount,\r\n        " +
                    "sum(CASE WHEN s.CURRENT_STATE = 'SAMP_COLLECTED' THEN 1 ELSE 0 END) AS CollectedCount,\r\n        " +
                    "sum(CASE WHEN s.CURRENT_STATE = 'SAMP_NOT_COLLECTED' THEN 1 ELSE 0 END) AS NotCollectedCount,\r\n        " +
                    "max(s.MODDATE) as MaxModDate\r\n    from\r\n        " +
                    "CIM_CollectionGroupSamples cgs\r\n        " +
                    "join SAMPLE s on cgs.SampNo = s.Sampno\r\n    " +
                    "group by cgs.CollectionGroupId) cgss ON cgss.CollectionGroupId = cg.Id\r\n)", "cgs",
                    "gr.SAMPNO = cgs.SAMPNO"
                );

                // Id is selected twice: as groupValue for the shared filters and sorting, and
                // under the collection-group id title for display.
                groupBase = collectionGroupSamplesSource.GetField("Id", FieldNameGroupValue).Select().Group();
                collectionGroupId = collectionGroupSamplesSource.GetField("Id", ExplorerCustomField.CollectionGroupId.GetTitle(), false).Select().Group();
                collectionGroupName = collectionGroupSamplesSource.GetField("Name", ExplorerCustomField.CollectionGroupName.GetTitle()).Select().Group();
                collectionGroupDescription = collectionGroupSamplesSource.GetField("Description", ExplorerCustomField.CollectionGroupDescription.GetTitle()).Select().Group();
                // Joins the user tables on cgs.OwnerId to read the owner's initials. The
                // created-by join below uses a different set of aliases, so both joins can sit in
                // the same FROM clause.
                collectionGroupOwner = query.AddWithInitialsUserExtension("cgs", "OwnerId", "cgous", "cgoex", "cgoup", "UNUMBER", true)
                    .GetField("Initials", ExplorerCustomField.CollectionGroupOwner.GetTitle()).Select().Group();
                // The raw owner id is selected and grouped under its own alias but kept in no
                // variable, so no filter or sort in this method refers to it.
                collectionGroupSamplesSource.GetField("OwnerId", "CollectionGroupOwnerId", false).Select().Group();
                collectionGroupCreatedUser = query.AddWithInitialsUserExtension("cgs", "CreatedBy", "cgcus", "cgcex", "cgcup", "UNUMBER", true)
                    .GetField("Initials", ExplorerCustomField.CollectionGroupCreatedUser.GetTitle()).Select().Group();
                collectionGroupSamplesSource.GetField("CreatedBy", "CollectionGroupCreatedBy", false).Select().Group();
                collectionGroupCreatedDate = collectionGroupSamplesSource.GetField("CreatedOn", ExplorerCustomField.CollectionGroupCreatedOn.GetTitle(), false).Select().Group();
                collectionGroupUpdatedDate = collectionGroupSamplesSource.GetField("UpdatedOn", ExplorerCustomField.CollectionGroupUpdatedOn.GetTitle(), false).Select().Group();
                collectionGroupPendingSamples = collectionGroupSamplesSource.GetField("PendingCount", ExplorerCustomField.CollectionGroupPendingSamples.GetTitle(), false).Select().Group();
                collectionGroupCollectedSamples = collectionGroupSamplesSource.GetField("CollectedCount", ExplorerCustomField.CollectionGroupCollectedSamples.GetTitle(), false).Select().Group();
                collectionGroupNotCollectedSamples = collectionGroupSamplesSource.GetField("NotCollectedCount", ExplorerCustomField.CollectionGroupNotCollectedSamples.GetTitle(), false).Select().Group();
                collectionGroupStatus = collectionGroupSamplesSource.GetField("CollectionGroupStatus", ExplorerCustomField.CollectionGroupStatus.GetTitle(), false).Select().Group();
                // Not selected or grouped, so it stays a per-sample column of gr and never appears
                // in the grouped output. Only the filter loop below uses it.
                collectionGroupLogBatch = source.GetField(ExplorerCustomField.LogBatch.GetTitle());

                // Same pattern as the batch loop: a key found in either dictionary is mapped to
                // its field and filtered with the display mode and data type of its field model.
                foreach (var item in new[]
                         {
                             FilterCollectionGroupId, FilterCollectionGroupName, FilterCollectionGroupDescription,
                             FilterCollectionGroupOwner, FilterCollectionGroupCreatedUser, FilterCollectionGroupCreatedDate,
                             FilterCollectionGroupUpdatedDate, FilterCollectionGroupPendingSamples, FilterCollectionGroupCollectedSamples,
                             FilterCollectionGroupNotCollectedSamples, FilterCollectionGroupStatus, FilterCollectionGroupLogBatch
                         })
                {
                    if ((paramObject.ContextFilter != null && paramObject.ContextFilter.ContainsKey(item)) ||
                        (paramObject.AdditionalFilter != null && paramObject.AdditionalFilter.ContainsKey(item)))
                    {
                        QField field = null;
                        switch (item)
                        {
                            case FilterCollectionGroupId:
                                field = collectionGroupId;
                                break;
                            case FilterCollectionGroupName:
                                field = collectionGroupName;
                                break;
                            case FilterCollectionGroupDescription:
                                field = collectionGroupDescription;
                                break;
                            case FilterCollectionGroupOwner:
                                field = collectionGroupOwner;
                                break;
                            case FilterCollectionGroupCreatedUser:
                                field = collectionGroupCreatedUser;
                                break;
                            case FilterCollectionGroupCreatedDate:
                                field = collectionGroupCreatedDate;
                                break;
                            case FilterCollectionGroupUpdatedDate:
                                field = collectionGroupUpdatedDate;
                                break;
                            case FilterCollectionGroupPendingSamples:
                                field = collectionGroupPendingSamples;
                                break;
                            case FilterCollectionGroupCollectedSamples:
                                field = collectionGroupCollectedSamples;
                                break;
                            case FilterCollectionGroupNotCollectedSamples:
                                field = collectionGroupNotCollectedSamples;
                                break;
                            case FilterCollectionGroupStatus:
                                field = collectionGroupStatus;
                                break;
                            // collectionGroupLogBatch filters on the log batch of the samples
                            // before they are grouped.
                            case FilterCollectionGroupLogBatch:
                                field = collectionGroupLogBatch;
                                break;
                            default:
                                continue;
                        }

                        var fieldModel = fields.FirstOrDefault(x => x.FieldName.Equals(item, StringComparison.InvariantCultureIgnoreCase));

                        if (fieldModel != null)
                        {
                            var displayMode = default(DisplayMode);
                            var columnType = default(ColumnType);
                            EnumUtils.TryGetByTitle(fieldModel.DisplayMode, out displayMode);
                            EnumUtils.TryGetByTitle(fieldModel.DataType, out columnType);

                            if (paramObject.ContextFilter != null && paramObject.ContextFilter.ContainsKey(item))
                            {
                                query.Filter.AddFilter(field, displayMode, columnType, paramObject.ContextFilter[item]);
                            }

                            if (paramObject.AdditionalFilter != null && paramObject.AdditionalFilter.ContainsKey(item))
                            {
                                query.Filter.AddFilter(field, displayMode, columnType, paramObject.AdditionalFilter[item]);
                            }
                        }
                    }
                }
            }
            else if (groupBy == ExplorerCustomField.LogBatch.GetTitle())
            {
                groupBase = source.GetField(groupBy, FieldNameGroupValue).Select().Group();
                var additionalLogSource = query.AddSource(QJoin.Left,
                    "(SELECT GRPID AS ghGrpId, MODDATE AS ghModDate FROM GROUPHEADER)", "gh",
                    "gr.logBatch = gh.ghGrpId");

                // Both header columns are grouped, which allows ghModDate to appear unaggregated
                // in the lastModified CASE below.
                additionalLogSource.GetField("ghGrpId").Select().Group();
                additionalLogSource.GetField("ghModDate").Select().Group();
            }
            else
            {
                // Any other groupBy is taken as a column name of gr and grouped as it is.
                groupBase = source.GetField(groupBy, FieldNameGroupValue).Select().Group();
            }

            if (groupBy == ExplorerCustomField.LogBatch.GetTitle())
            {
                // Groups with no header row (ghGrpId null) fall back to MAX(gr.Modified); the
                // others report the header's MODDATE, even if a sample changed later.
                query.AddSelect($"CASE WHEN ghGrpId IS NULL THEN MAX(gr.Modified) ELSE ghModDate END as {FieldNameLastModified}");
            }
            else
            {
                query.AddSelect($"MAX(gr.Modified) as {FieldNameLastModified}");
            }

            // Counts joined rows per group, so in the joined branches a sample is counted once for
            // each matching batch or collection-group row.
            query.AddSelect($"COUNT(*) as {FieldNameSamplesCount}");

            // groupField must be found. Its DisplayMode is read unconditionally further down, and
            // its DataType is read when a batchName context filter is given, so a groupBy with no
            // matching field model throws NullReferenceException.
            var groupField = fields.FirstOrDefault(x =>
                x.FieldName.Equals(groupBy, StringComparison.InvariantCultureIgnoreCase));

            // A batchName context filter is applied to groupBase in every branch, using the group
            // field's display mode and type. The value must be a JObject or the cast throws; a
            // null value adds nothing. Under QA/QC batch grouping the batch loop also applies it
            // to the batch-name column, so the condition is added twice.
            if (paramObject.ContextFilter != null && paramObject.ContextFilter.ContainsKey(FilterBatchName))
            {
                var displayMode = default(DisplayMode);
                var columnType = default(ColumnType);
                EnumUtils.TryGetByTitle(groupField.DisplayMode, out displayMode);
                EnumUtils.TryGetByTitle(groupField.DataType, out columnType);
                var groups = (JObject)paramObject.ContextFilter.FirstOrDefault(x => x.Key.Equals(FilterBatchName)).Value;

                if (groups != null)
                {
                    query.Filter.AddFilter(groupBase, displayMode, columnType, groups); ;
                }
            }

            // CheckedGroups limits the result to the listed group values. Null leaves all groups;
            // an empty list adds 1 = 0, so no group is returned. Otherwise the first non-null item
            // decides whether the values are treated as numbers or as strings.
            if (paramObject.CheckedGroups != null)
            {
                if (paramObject.CheckedGroups.Any())
                {
                    var firstCheckedGroup = paramObject.CheckedGroups.FirstOrDefault(x => x != null);

                    // When the first non-null item is an int or a long, every entry is converted
                    // with Convert.ToInt64 and nulls are kept. Example: [5, null, 7] gives
                    // groupBase IS NULL OR groupBase IN (5, 7).
                    if (firstCheckedGroup is int || firstCheckedGroup is long)
                    {
                        var arrWithNulls =
                            paramObject.CheckedGroups.Select(x => x == null ? (long?)null : Convert.ToInt64(x)).ToArray();

                        // A null entry becomes an IS NULL test, because SQL IN never matches NULL;
                        // the remaining values go into an IN joined to it by OR.
                        if (arrWithNulls.Contains(null))
                        {
                            if (arrWithNulls.Length == 1)
                            {
                                query.Filter.AddIsNull(groupBase);
                            }
                            else
                            {
                                var subFilter = query.Filter.AddFilter(QJumper.Or);

                                subFilter.AddIsNull(groupBase);
                                subFilter.AddIn(groupBase,
                                    arrWithNulls.Where(x => x != null).Select(x => (object)x).ToArray());
                            }
                        }
                        else
                        {
                            // Without nulls, the original values are passed to AddIn unconverted.
                            query.Filter.AddIn(groupBase, paramObject.CheckedGroups);
                        }
                    }
                    else
                    {
                        // Covers strings and also a list made only of nulls, where
                        // firstCheckedGroup is null. Each entry is cast to string, so a non-null
                        // entry of any other type throws InvalidCastException.
                        var arrWithNullsString =
                            paramObject.CheckedGroups.Select(x => (string)x).ToArray();

                        if (arrWithNullsString.Contains(null))
                        {
                            // Example: [null] gives only IS NULL, and ["A", null] gives IS NULL OR
                            // IN ('A').
                            if (arrWithNullsString.Length == 1)
                            {
                                query.Filter.AddIsNull(groupBase);
                            }
                            else
                            {
                                var subFilter = query.Filter.AddFilter(QJumper.Or);

                                subFilter.AddIsNull(groupBase);
                                subFilter.AddIn(groupBase,
                                    arrWithNullsString.Except(new[] { (string)null }).ToArray());
                            }
                        }
                        else
                        {
                            query.Filter.AddIn(groupBase, paramObject.CheckedGroups);
                        }
                    }
                }
                else
                {
                    query.Filter.AddExpression("1 = 0");
                }
            }

            // This builder selects everything from the grouped query under the alias gr2.
            // groupsDbName gives access to its output aliases for filters and sorting.
            var groupsDbName = AddSource(query, "gr2");

            AddSelect("gr2.*");

            // When the group column holds users, the user extension is added for gr2.groupValue,
            // under aliases distinct from the batch-user join below.
            if (groupField.DisplayMode.Equals(DisplayMode.User.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                this.AddUserExtension("gr2", FieldNameGroupValue, "logus", "logex", "logup", "INITIALS");
            }

            if (groupBy == ExplorerCustomField.QaqcBatch.GetTitle())
            {
                this.AddUserExtension("gr2", ExplorerCustomField.QaQcBatchUser.GetTitle(), "qaqcus", "qaqcex", "qaqcup", "INITIALS");
            }

            if (paramObject.ContextFilter != null)
            {
                if (paramObject.ContextFilter.ContainsKey(FieldNameSamplesCount))
                {
                    // The value must be a JObject with From and To, and either may be missing.
                    // Both present gives a between filter, From alone gives AddLarger, To alone
                    // gives AddLess, and neither gives no filter. Example: {"From": 10} adds only
                    // AddLarger(samplesCount, 10).
                    var samplesCountRange = JsonConvert.DeserializeObject<Range<float?>>(((JObject)paramObject.ContextFilter[FieldNameSamplesCount]).ToString());

                    // The column is read through gr2 by the name the inner query gave it, since
                    // these columns exist only as output aliases of "gr".
                    var field = groupsDbName.GetField(FieldNameSamplesCount);

                    if (samplesCountRange.From.HasValue && samplesCountRange.To.HasValue)
                    {
                        GetFilter().AddBetween(field, samplesCountRange.From, samplesCountRange.To);
                    }
                    else if (samplesCountRange.From.HasValue)
                    {
                        GetFilter().AddLarger(field, samplesCountRange.From);
                    }
                    else if (samplesCountRange.To.HasValue)
                    {
                        GetFilter().AddLess(field, samplesCountRange.To);
                    }
                }

                if (paramObject.ContextFilter.ContainsKey(FieldNameLastModified))
                {
                    var rangeValue = paramObject.ContextFilter[FieldNameLastModified];
                    // Same From and To rules as for the sample count, applied with dates to gr2's
                    // lastModified.
                    var range = JsonConvert.DeserializeObject<Range<DateTime?>>(((JObject)rangeValue).ToString());
                    var lastModifiedField = groupsDbName.GetField(FieldNameLastModified);

                    if (range.From.HasValue && range.To.HasValue)
                    {
                        GetFilter().AddBetween(lastModifiedField, range.From, range.To);
                    }
                    else if (range.From.HasValue)
                    {
                        GetFilter().AddLarger(lastModifiedField, range.From);
                    }
                    else if (range.To.HasValue)
                    {
                        GetFilter().AddLess(lastModifiedField, range.To);
                    }
                }
            }

            // Sorts on gr2 columns. batchName maps to groupValue, lastModified and samplesCount
            // sort by their own alias, branch-specific fields are allowed only under their own
            // grouping, and anything else sorts by groupValue ascending.
            if (FilterBatchName.Equals(paramObject.SortField, StringComparison.InvariantCultureIgnoreCase))
            {
                groupsDbName.GetField(FieldNameGroupValue).Sort(paramObject.SortDirection);
            }
            else if (new[] { FieldNameLastModified, FieldNameSamplesCount }.Contains(paramObject.SortField, StringComparer.InvariantCultureIgnoreCase))
            {
                groupsDbName.GetField(paramObject.SortField).Sort(paramObject.SortDirection.Trim());
            }
            else if (
                groupBy == ExplorerCustomField.QaqcBatch.GetTitle() && 
                new[] { FilterBatchNumber, FilterBatchTest, FilterBatchDate, FilterBatchUser, FilterQaSample }
                .Contains(paramObject.SortField, StringComparer.InvariantCultureIgnoreCase)
            )
            {
                groupsDbName.GetField(paramObject.SortField).Sort(paramObject.SortDirection.Trim());
            }
            else if (
                groupBy == FilterCollectionGroupId &&
                new[] { 
                    FilterCollectionGroupId, FilterCollectionGroupName, FilterCollectionGroupDescription,
                    FilterCollectionGroupOwner, FilterCollectionGroupCreatedUser, FilterCollectionGroupCreatedDate,
                    FilterCollectionGroupUpdatedDate, FilterCollectionGroupPendingSamples, FilterCollectionGroupCollectedSamples,
                    FilterCollectionGroupNotCollectedSamples, FilterCollectionGroupStatus 
                }.Contains(paramObject.SortField, StringComparer.InvariantCultureIgnoreCase)
            )
            {
                // collectionGroupLogBatch is not in this list, because that column is not part of
                // gr2.
                groupsDbName.GetField(paramObject.SortField).Sort(paramObject.SortDirection.Trim());
            }
            else
            {
                // Default order, which also covers an empty or unrecognised SortField.
                groupsDbName.GetField(FieldNameGroupValue).Sort(SortOrder.Asc.GetTitle());
            }

            // The total wrapper is added only on request; paging always wraps the final query,
            // after sorting and the total.
            if (paramObject.IncludeTotal)
            {
                WrapTotal();
            }

            WrapPaging();
        }

        #endregion
    }
}
