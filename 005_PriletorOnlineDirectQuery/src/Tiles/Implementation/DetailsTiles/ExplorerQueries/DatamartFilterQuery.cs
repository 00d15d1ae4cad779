/*
 * Builds the SQL that lists samples for an explorer tile. An inner query over the sample and
 * user-fields tables becomes the derived table "dms", and joins and filters are layered on top of
 * it. The constructor copies the parameter object's properties into the shared DynamicParameters,
 * and every filter added later writes its parameters into that same collection. The first ToString
 * call runs GenerateQuery. Each context or additional filter value goes through AddFilterValue,
 * which tries the custom handlers in AddedCustomFilter first and otherwise uses the generic
 * filter. All batch columns share one BATHEAD join, which is added only when first needed.
 */
using System.Collections;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Priletor.Online.Models;
using System;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    public class DatamartFilterQuery<TInput> : BaseExplorerQuery where TInput : class, ISamplePageEngine, new()
    {
        /// <summary>
        /// Supplies the column list for the inner query and the set of fields that the context and
        /// additional filters may target.
        /// </summary>
        protected readonly IEnumerable<FieldModel> fields;

        private readonly IApplicationContext applicationContext;
        private readonly TInput paramObject;
        private readonly string tileQuery;
        private readonly bool isTileDatamartBased;
        /// <summary>
        /// The same instance is handed to the base builder, the inner builder and every filter, so
        /// all parameters end up in one collection that is bound to the final SQL.
        /// </summary>
        private readonly DynamicParameters dynamicParameters;
        private readonly bool isOracle;
        private readonly bool skipOwnerships;
        private bool isQueryGenerated;

        /// <summary>
        /// Stays null until the first batch filter needs it. AddBatHeadTable then sets it, so later
        /// batch filters reuse the bS/bH joins instead of adding those aliases a second time.
        /// </summary>
        private QSource batHeadSource;
        private QSource collectionGroupSamplesSource;

        /// <summary>
        /// This fragment ends at "WHERE duedatecalc.DUEDATE " so that callers can append a
        /// comparison. Per analysis row it takes the earlier of the sample and analysis due dates,
        /// or NULL when either is null. For example, a sample due 10 March with an analysis due 5
        /// March yields 5 March. It refers to dms.SAMPNO, so it only works inside the outer query.
        /// Wrapped in EXISTS, a sample passes when any of its rows meets the comparison, and a
        /// sample with no analysis never does.
        /// </summary>
        private string _overAllDueDateSQL =
          @"SELECT 1 FROM (SELECT CASE WHEN s.DUEDATE IS NULL OR a.ADUEDATE IS NULL THEN NULL ELSE CASE WHEN s.DUEDATE < a.ADUEDATE THEN s.DUEDATE ELSE a.ADUEDATE END END as DUEDATE FROM SAMPLE s LEFT JOIN ANALYSIS a ON 
                  s.SAMPNO = a.SAMPNO WHERE s.SAMPNO = dms.SAMPNO) duedatecalc WHERE duedatecalc.DUEDATE ";

        public DatamartFilterQuery(IApplicationContext applicationContext, TInput paramObject, IEnumerable<FieldModel> fields, DynamicParameters dynamicParameters, bool isOracle, string tileQuery = null, bool isTileDatamartBased = false, bool skipOwnerships = false) : base(dynamicParameters, isOracle)
        {
            this.applicationContext = applicationContext;

            this.paramObject = paramObject;
            this.fields = fields;
            this.tileQuery = tileQuery;
            this.isTileDatamartBased = isTileDatamartBased;
            this.dynamicParameters = dynamicParameters;
            this.isOracle = isOracle;
            this.skipOwnerships = skipOwnerships;

            // Properties marked with IgnorParameterAttribute, and properties whose value is null,
            // are skipped. A null property therefore adds no parameter of that name. Each
            // remaining property name becomes a parameter name unchanged.
            var paramProps = paramObject.GetType()
              .GetProperties(BindingFlags.Public | BindingFlags.Instance)
              .Where(prop => !Attribute.IsDefined(prop, typeof(IgnorParameterAttribute)))
              .Select(prop => new KeyValuePair<string, object>(prop.Name, prop.GetValue(paramObject, null)))
              .Where(kv => kv.Value != null)
              .ToDictionary(kv => kv.Key, kv => kv.Value);

            // This runs before any filter is built, so the property values are already in the
            // shared collection when the later filters add their own parameters.
            dynamicParameters.AddDynamicParams(paramProps);
        }

        public override string ToString()
        {
            // The query is built on the first call only, so later calls do not add the sources
            // and filters again.
            if (!isQueryGenerated)
            {
                GenerateQuery();
                isQueryGenerated = true;
            }

            return base.ToString();
        }

        /// <summary>
        /// Builds the inner query: the sample table as smp, left-joined to user fields as uf on the
        /// sample number. The left join keeps samples that have no user-field row, whose uf columns
        /// come back null. SubstitutionDatamartFields adds the requested columns. The sample number
        /// and a replicate flag are always selected, and the collection date is computed here
        /// rather than read from the sample row.
        /// </summary>
        private QBuilder GetDatamartSubstitutionQBuilder()
        {
            var builder = new QBuilder(dynamicParameters, IsOracle);

            var baseDatamartTableAlias = "smp";
            var sampleSource = builder.AddSource(source: ExplorerTable.Sample.GetTitle(), alias: baseDatamartTableAlias);
            var userFieldsSource = builder.AddSource(QJoin.Left, source: ExplorerTable.UserFields.GetTitle(), alias:"uf", joinExpression: $"{baseDatamartTableAlias}.{SampleMapping.Map[SampleField.Sampno].ColumnName} = uf.{SampleMapping.Map[SampleField.Sampno].ColumnName}");

            SubstitutionDatamartFields(sampleSource, userFieldsSource);

            builder.AddSelect($"{baseDatamartTableAlias}.{SampleMapping.Map[SampleField.Sampno].ColumnName}");

            // Yields 1 when any RESULT row for the sample has REPLNUM above 0, and 0 otherwise.
            // The text hard-codes smp, so it must match baseDatamartTableAlias.
            builder.AddSelect("CASE WHEN EXISTS (SELECT 1 FROM RESULT WHERE REPLNUM > 0 AND SAMPNO = smp.SAMPNO) THEN 1 ELSE 0 END AS hasReplicates");

            if (fields != null)
            {
                var samplingDateField = fields.Any(x => x.ColumnName == SampleMapping.Map[SampleField.Collected].ColumnName);

                if (samplingDateField)
                {
                    // SubstitutionDatamartFields skips the sample's own Collected column, so this
                    // subquery supplies it under the same alias. MAX returns the latest analysis
                    // date, or NULL when the sample has no analysis rows.
                    builder.AddSelect($@"(SELECT MAX(ASDATE) FROM ANALYSIS a WHERE a.SAMPNO = smp.SAMPNO) AS {SampleMapping.Map[SampleField.Collected].QueryAlias}");
                }
            }

            return builder;
        }

        private void GenerateQuery()
        {
            // The inner joins that custom filters may add (department, analysis, result, batch)
            // can return one row per joined record. DISTINCT folds those rows back to one per
            // sample.
            UseDistinct();
            // Every expression added after this point refers to the derived table through the
            // alias dms.
            var samplesDataSource = AddSource(GetDatamartSubstitutionQBuilder(), "dms");

            AddSelect("dms.*");

            // A left join, so samples that belong to no collection group are kept.
            collectionGroupSamplesSource = AddSource(QJoin.Left, source: "CIM_CollectionGroupSamples",
                alias: "lccgs", joinExpression: "lccgs.SampNo = dms.SAMPNO");

            if (!skipOwnerships)
            {
                // When skipOwnerships is true, no ownership restriction is added and the user's
                // ownerships do not limit the rows.
                Filter.AddExpression(OwnershipsQGen.GetSmpOwnSql("dms", "@UserId", true));
            }

            AddExternalTablesFilters(this, samplesDataSource, Filter);

            AddFieldsFilter(this, samplesDataSource, Filter);
            Filter.AddFilter(new ContextQaqcBatchFilter(paramObject, dynamicParameters, isOracle, "dms"));
            Filter.AddFilter(new AdditionalQaqcBatchFilter(paramObject, dynamicParameters, isOracle, "dms"));

            if (tileQuery != null)
            {
                // The inner join keeps only samples that the tile query returns. That query must
                // expose SAMPNO, and ViewedOn or ViewsCount when the matching flag is set. If both
                // flags are set, ShowLastViewed takes precedence.
                AddSource(QJoin.Inner, $"({tileQuery})", "t1", "t1.SAMPNO = dms.SAMPNO");

                if (paramObject.ShowLastViewed)
                {
                    AddSelect("t1.ViewedOn AS ViewedOn");
                }
                else if (paramObject.ShowTopViewed)
                {
                    AddSelect("t1.ViewsCount AS ViewsCount");
                }
            }
            else if (paramObject.ShowLastViewed)
            {
                // With no tile query, the last-viewed builder is scoped to the current user's id.
                // The inner join drops samples that user has never viewed.
                var lastViewedQBuilder = new LastViewedSamples(dynamicParameters, isOracle, applicationContext.UserId);

                AddSource(QJoin.Inner, lastViewedQBuilder, "lasts", "lasts.ObjectStringId = dms.SAMPNO");

                AddSelect("lasts.ViewedOn AS ViewedOn");
            }
            else if (paramObject.ShowTopViewed)
            {
                // No user id is passed here, so the view counts are not limited to the current
                // user.
                var topViewedQBuilder = new TopViewedSamples(dynamicParameters, isOracle);

                var topsSource = AddSource(QJoin.Inner, topViewedQBuilder, "tops", "tops.ObjectStringId = dms.SAMPNO");

                var viewsCountField = topsSource.GetField("ViewsCount");

                viewsCountField.Select();
            }

            // A null list means no restriction. An empty list means nothing is checked, so "1 = 0"
            // returns no rows instead of building an empty IN list.
            if (paramObject.CheckedSamples != null)
            {
                if (paramObject.CheckedSamples.Any())
                {
                    Filter.AddIn(samplesDataSource.GetField("SAMPNO"), paramObject.CheckedSamples);
                }
                else
                {
                    Filter.AddExpression("1 = 0");
                }
            }

            // The group value applies to one of three targets: a QAQC batch, a collection group,
            // or an ordinary dms column.
            if (!string.IsNullOrEmpty(paramObject.GroupFilterField))
            {
                if (paramObject.GroupFilterField.Equals(ExplorerCustomField.QaqcBatch.GetTitle()))
                {
                    var batchFilter = Filter.AddFilter(QJumper.Or);

                    if (paramObject.GroupFilterValue == null)
                    {
                        // A null value selects samples that are in no batch. The return ends
                        // GenerateQuery early, which works only while this block is the last step;
                        // any step added after it would be skipped for this case.
                        batchFilter.AddExpression($@"NOT EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = dms.SAMPNO)");
                        return;
                    }

                    // The batch name is bound as a parameter rather than written into the SQL
                    // text.
                    var batchNameParam = QueryUtils.Param(dynamicParameters, ExplorerCustomField.QaqcBatch.GetTitle(), paramObject.GroupFilterValue, isOracle, true);
                    batchFilter.AddExpression($@"EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = dms.SAMPNO AND bs.BATNAME = {batchNameParam})");
                }
                else if (paramObject.GroupFilterField.Equals(ExplorerCustomField.CollectionGroupId.GetTitle()))
                {
                    var cimFilter = Filter.AddFilter(QJumper.Or);

                    if (paramObject.GroupFilterValue == null)
                    {
                        // A null value selects samples in no collection group. The return relies
                        // on this block being last, as in the batch branch.
                        cimFilter.AddExpression($@"NOT EXISTS(SELECT 1 FROM CIM_CollectionGroupSamples cgs WHERE cgs.SAMPNO = dms.SAMPNO)");
                        return;
                    }

                    var cimParam = QueryUtils.Param(dynamicParameters, ExplorerCustomField.CollectionGroupId.GetTitle(), paramObject.GroupFilterValue, isOracle, true);
                    cimFilter.AddExpression($@"EXISTS(SELECT 1 FROM CIM_CollectionGroupSamples cgs WHERE cgs.SAMPNO = dms.SAMPNO AND cgs.CollectionGroupId = {cimParam})");
                }
                else
                {
                    var argsFilter = Filter.AddFilter(QJumper.Or);

                    // In the null branch the field name is written straight into the SQL text.
                    // Only a letter or underscore followed by letters, digits or underscores is
                    // accepted. A name such as "SAMP NO" gets "1 = 0" and returns no rows.
                    if (!Regex.IsMatch(paramObject.GroupFilterField, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                    {
                        argsFilter.AddExpression("1 = 0");
                    }
                    else if (paramObject.GroupFilterValue == null)
                    {
                        // NULLIF turns an empty string into NULL, so a null group value matches
                        // both NULL and '' in that column.
                        argsFilter.AddExpression($@"NULLIF(dms.{paramObject.GroupFilterField}, '') IS NULL");
                    }
                    else
                    {
                        // A non-null value becomes an equality test against the dms column of that
                        // name.
                        argsFilter.AddEqual(samplesDataSource.GetField(paramObject.GroupFilterField), paramObject.GroupFilterValue);
                    }
                }
            }
        }

        /// <summary>
        /// Selects each Sample-table field from smp and each UserFields field from uf, passing
        /// FieldName as the second argument of GetField. SSTATUS is the exception: it passes its
        /// column name instead. Fields from any other table are not selected in the inner query.
        /// </summary>
        private void SubstitutionDatamartFields(QSource sampleSource, QSource userFieldsSource)
        {
            foreach (var field in fields)
            {
                if (field.TableName == ExplorerTable.Sample.GetTitle())
                {
                    var fieldName = field.ColumnName == "SSTATUS" ? field.ColumnName : field.FieldName;

                    // The collection date is left out here because GetDatamartSubstitutionQBuilder
                    // selects it through the ASDATE subquery under the same alias.
                    if (field.ColumnName != SampleMapping.Map[SampleField.Collected].ColumnName)
                        sampleSource.GetField(field.ColumnName, fieldName).Select();
                }
                else if (field.TableName == ExplorerTable.UserFields.GetTitle())
                {
                    var sampleDatamartField = userFieldsSource.GetField(field.ColumnName, field.FieldName);

                    sampleDatamartField.Select();
                }
            }
        }
        /// <summary>
        /// Covers filters whose data lives outside dms, such as analysis, reference and batch
        /// values. A field is used only when the field list holds an entry whose FieldName equals
        /// the custom field's title. Its context and additional values are each applied, so both
        /// restrictions hold when both are present.
        /// </summary>
        void AddExternalTablesFilters(QBuilder builder, QSource source, BaseExplorerFilter filter)
        {
            var customFields = new ExplorerCustomField[]
            {
                ExplorerCustomField.AnalysisDepartment,
                ExplorerCustomField.AnalysisStatus,
                ExplorerCustomField.AnalysisDueDate,
                ExplorerCustomField.AnalysisCode,
                ExplorerCustomField.SampleARef,
                ExplorerCustomField.SampleRRef
            };

            // The batch columns become filterable only while rows are grouped by QAQC batch, so
            // grouping by any other value ignores batch filters.
            if (paramObject.GroupFilterField != null && paramObject.GroupFilterField.Equals(ExplorerCustomField.QaqcBatch.GetTitle()))
            {
                customFields = customFields.Union(new[]
                {
                    ExplorerCustomField.QaQcBatchName,
                    ExplorerCustomField.QaQcBatchNumber,
                    ExplorerCustomField.QaQcBatchTest,
                    ExplorerCustomField.QaQcBatchDate,
                    ExplorerCustomField.QaQcBatchUser,
                    ExplorerCustomField.QaQcSample
                }).ToArray();
            }

            foreach (var item in customFields)
            {
                var field = fields.FirstOrDefault(f => item.GetTitle() == f.FieldName);

                if (field != null)
                {
                    // The TryGetByTitle results are not checked. An unknown title leaves
                    // displayMode and columnType at their enum default values.
                    EnumUtils.TryGetByTitle(field.DisplayMode, out DisplayMode displayMode);
                    EnumUtils.TryGetByTitle(field.DataType, out ColumnType columnType);

                    string fieldAlias = item.GetTitle();
                    // The custom field's title doubles as the column alias that is looked up on
                    // dms.
                    var datamartField = source.GetField(fieldAlias);

                    if (paramObject.ContextFilter != null &&
                        paramObject.ContextFilter.ContainsKey(fieldAlias))
                    {
                        AddFilterValue(builder, filter, datamartField, displayMode, columnType, paramObject.ContextFilter[fieldAlias]);
                    }

                    if (paramObject.AdditionalFilter != null &&
                        paramObject.AdditionalFilter.ContainsKey(fieldAlias))
                    {
                        AddFilterValue(builder, filter, datamartField, displayMode, columnType, paramObject.AdditionalFilter[fieldAlias]);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the context and additional values to every field whose table is not one of the
        /// six excluded tables, matching each one against the dms column named by its FieldName.
        /// The "sampleIdSelection" key is handled separately afterwards.
        /// </summary>
        void AddFieldsFilter(QBuilder builder, QSource source, BaseExplorerFilter filter)
        {
            foreach (var field in fields.Where(f => f.TableName != ExplorerTable.Sample.GetTitle() &&
                                                  f.TableName != ExplorerTable.BatHead.GetTitle() &&
                                                  f.TableName != ExplorerTable.Analysis.GetTitle() &&
                                                  f.TableName != ExplorerTable.Result.GetTitle() &&
                                                  f.TableName != ExplorerTable.CollectionGroupSamples.GetTitle() &&
                                                  f.TableName != ExplorerTable.CollectionGroups.GetTitle()))
            {
                EnumUtils.TryGetByTitle(field.DisplayMode, out DisplayMode displayMode);
                EnumUtils.TryGetByTitle(field.DataType, out ColumnType columnType);

                var datamartField = source.GetField(field.FieldName);

                if (paramObject.ContextFilter != null &&
                    paramObject.ContextFilter.ContainsKey(field.FieldName))
                {
                    AddFilterValue(builder, filter, datamartField, displayMode, columnType, paramObject.ContextFilter[field.FieldName]);
                }

                if (paramObject.AdditionalFilter != null &&
                    paramObject.AdditionalFilter.ContainsKey(field.FieldName))
                {
                    AddFilterValue(builder, filter, datamartField, displayMode, columnType, paramObject.AdditionalFilter[field.FieldName]);
                }
            }

            if (paramObject.AdditionalFilter != null &&
                paramObject.AdditionalFilter.ContainsKey("sampleIdSelection"))
            {
                // The selection is applied only when a Sample-table field titled SampleId is in
                // the field list; otherwise the key is ignored.
                var sampleIdField = fields.FirstOrDefault(f => f.TableName == ExplorerTable.Sample.GetTitle() && f.FieldName == ExplorerCustomField.SampleId.GetTitle());

                if (sampleIdField != null)
                {
                    EnumUtils.TryGetByTitle(sampleIdField.DataType, out ColumnType columnType);

                    var datamartField = source.GetField(sampleIdField.FieldName);

                    // The selection is passed in Lookup mode. An array reaches the SampleId case
                    // in AddedCustomFilter and becomes an IN list. Any other value falls through
                    // to the generic filter.
                    AddFilterValue(builder, filter, datamartField, DisplayMode.Lookup, columnType, paramObject.AdditionalFilter["sampleIdSelection"]);
                }
            }
        }

        private void AddFilterValue(QBuilder builder, BaseExplorerFilter filter, QField field, DisplayMode displayMode, ColumnType columnType, object filterValue)
        {
            // Custom handling wins. The generic filter runs only when AddedCustomFilter reports
            // that it did not take the value.
            if (!AddedCustomFilter(builder, filter, field, displayMode, columnType, filterValue))
            {
                filter.AddFilter(field, displayMode, columnType, filterValue);
            }
        }

        /// <summary>
        /// Matches the field alias to a custom field title. It returns true once a case has handled
        /// the value, even if that case added no expression, and false to hand the value to the
        /// generic filter.
        /// </summary>
        bool AddedCustomFilter(QBuilder builder, BaseExplorerFilter filter, QField field, DisplayMode displayMode, ColumnType columnType, object filterValue)
        {
            if (!EnumUtils.TryGetByTitle(field.FieldAlias, out ExplorerCustomField explorerField))
            {
                return false;
            }

            switch (explorerField)
            {
                case ExplorerCustomField.Status:
                    if (filterValue is JArray filterArray)
                    {
                        // Each array element is cast to int, so a non-numeric element throws. A
                        // scalar value goes through Convert.ToInt32; for example, "3" becomes 3.
                        var arrayValue = filterArray.Select(x => (int)x).ToArray();
                        filter.AddIn(field, arrayValue);
                    }
                    else
                    {
                        filter.AddEqual(field, Convert.ToInt32(filterValue));
                    }
                    return true;
                case ExplorerCustomField.SampleId:
                    if (filterValue is JArray filterSampleIdArray)
                    {
                        var arrayValue = filterSampleIdArray.Select(x => x.ToString()).ToArray();
                        filter.AddIn(field, arrayValue);
                        return true;
                    }
                    // Only arrays are handled here. A scalar SampleId value returns false and goes
                    // to the generic filter.
                    return false;
                case ExplorerCustomField.AnalysisDepartment:
                    if (filterValue is JArray filterdepArray)
                    {
                        // JSON nulls become null entries. For example, [4, null] gives
                        // DepartmentId IN (4) OR DepartmentId IS NULL. The inner join drops
                        // samples that have no CIM_AggrSampleADept row. An empty array, or a value
                        // that is not an array, adds nothing but still returns true.
                        var arrayValue = filterdepArray.Select(x => (int?)x).ToArray();
                        if (arrayValue.Any())
                        {
                            var casadSource = builder.AddSource(QJoin.Inner, "CIM_AggrSampleADept", "casad", "casad.Sampno = dms.SAMPNO");
                            var deptField = casadSource.GetField("DepartmentId", "casad");
                            var argsFilter = filter.AddFilter(QJumper.Or);
                            if (arrayValue.Any(x => x.HasValue))
                            {
                                argsFilter.AddIn(deptField, arrayValue.Where(x => x.HasValue).Select(x => x.Value));
                            }
                            if (arrayValue.Any(x => x == null))
                            {
                                argsFilter.AddIsNull(deptField);
                            }
                        }
                    }
                    return true;
                case ExplorerCustomField.AnalysisStatus:
                    if (filterValue is JArray filterAsArray)
                    {
                        var filterAsLin = Enum.GetValues(typeof(AnalysisStatus)).Cast<int>();
                        // Values are intersected with the numbers defined in AnalysisStatus, and
                        // the survivors are written into the SQL text as quoted literals. If only
                        // 2 out of [2, 99] is defined, the test becomes ASTATUS in ('2'). When
                        // none survive, no expression is added.
                        var filterAsList = filterAsArray.Select(x => (int)x).Intersect(filterAsLin);
                        var arrayValue = filterAsList.Select(y => $@"'{y}'").ToArray();
                        if (arrayValue.Any())
                        {
                            filter.AddExpression($@"EXISTS(SELECT 1 FROM ANALYSIS WHERE Sampno = dms.SAMPNO AND ASTATUS in ({string.Join(", ", arrayValue)}))");
                        }
                    }
                    return true;
                case ExplorerCustomField.AnalysisDueDate:
                    {
                        // The value's string form is parsed as a JSON range. When both ends are
                        // set the test is BETWEEN, which includes the ends; a single end uses a
                        // strict comparison; no ends adds nothing. Both parameters are registered
                        // under fixed names in every case, even when their value is null.
                        var converted = JsonConvert.DeserializeObject<Range<object>>(filterValue.ToString());
                        if (converted.From != null && converted.To != null)
                        {
                            filter.AddExpression($"EXISTS ({_overAllDueDateSQL} BETWEEN @AggDueDateFrom AND @AggDueDateTo)");
                        }
                        else if (converted.From != null)
                        {
                            filter.AddExpression($"EXISTS({_overAllDueDateSQL} > @AggDueDateFrom)");
                        }
                        else if (converted.To != null)
                        {
                            filter.AddExpression($"EXISTS({_overAllDueDateSQL} < @AggDueDateTo)");
                        }
                        QueryUtils.Param(dynamicParameters, "AggDueDateFrom", converted.From, isOracle, false);
                        QueryUtils.Param(dynamicParameters, "AggDueDateTo", converted.To, isOracle, false);
                        return true;
                    }
                case ExplorerCustomField.AnalysisCode:
                    if (filterValue is JArray filterACodeArray)
                    {
                        var arrayValue = filterACodeArray.Select(x => (string)x).ToArray();
                        if (arrayValue.Any())
                        {
                            // The codes are bound as one array parameter. An empty array adds no
                            // expression.
                            var arrayCodesParam = QueryUtils.Param(dynamicParameters, "analysisCodes", arrayValue, this.isOracle, true);
                            filter.AddExpression($"dms.SAMPNO IN (SELECT DISTINCT SAMPNO FROM ANALYSIS WHERE ACODE IN {arrayCodesParam})");
                        }
                    }
                    return true;
                case ExplorerCustomField.SampleARef:
                    if (filterValue is JArray filterAsAr)
                    {
                        var arrayValue = filterAsAr.Select(x => (string)x).ToArray();
                        if (arrayValue.Any())
                        {
                            // An empty or null entry means "no reference". For example, ["A1", ""]
                            // gives AREF IN ('A1') OR AREF IS NULL. The inner join to ANALYSIS
                            // drops samples that have no analysis rows.
                            var casarSource = builder.AddSource(QJoin.Inner, ExplorerTable.Analysis.GetTitle(), "casar", "casar.Sampno = dms.SAMPNO");
                            var arefField = casarSource.GetField("AREF", "casar");

                            var argsFilter = filter.AddFilter(QJumper.Or);
                            if (arrayValue.Any(x => !string.IsNullOrEmpty(x)))
                            {
                                argsFilter.AddIn(arefField, arrayValue.Where(x => !string.IsNullOrEmpty(x)));
                            }
                            if (arrayValue.Any(x => string.IsNullOrEmpty(x)))
                            {
                                argsFilter.AddIsNull(arefField);
                            }
                        }
                    }
                    return true;
                case ExplorerCustomField.SampleRRef:
                    if (filterValue is JArray filterAsArDaughter)
                    {
                        var arrayValue = filterAsArDaughter.Select(x => (string)x).ToArray();
                        if (arrayValue.Any())
                        {
                            // Works like SampleARef, but against RESULT under the alias casrr, so
                            // samples with no result rows are dropped.
                            var casarSource = builder.AddSource(QJoin.Inner, "RESULT", "casrr", "casrr.Sampno = dms.SAMPNO");
                            var arefField = casarSource.GetField("AREF", "casrr");

                            var argsFilter = filter.AddFilter(QJumper.Or);
                            if (arrayValue.Any(x => !string.IsNullOrEmpty(x)))
                            {
                                argsFilter.AddIn(arefField, arrayValue.Where(x => !string.IsNullOrEmpty(x)));
                            }
                            if (arrayValue.Any(x => string.IsNullOrEmpty(x)))
                            {
                                argsFilter.AddIsNull(arefField);
                            }
                        }
                    }
                    return true;
                case ExplorerCustomField.QaQcBatchName:
                    // Outside QAQC batch grouping this returns false, and the generic filter then
                    // applies the value to the dms column instead.
                    if (paramObject.GroupFilterField == null || !paramObject.GroupFilterField.Equals(ExplorerCustomField.QaqcBatch.GetTitle()))
                    {
                        return false;
                    }

                    if (batHeadSource == null)
                        AddBatHeadTable(builder);

                    // The batch filters keep the display mode and column type of their field list
                    // entry. They only redirect the filter to the BATHEAD column.
                    var batchNameField = batHeadSource.GetField("BATNAME", "batchName");
                    filter.AddFilter(batchNameField, displayMode, columnType, filterValue);
                    return true;
                case ExplorerCustomField.QaQcBatchNumber:
                    // The remaining batch fields are always handled here. The BATHEAD join is
                    // added the first time any of them is used.
                    if (batHeadSource == null)
                        AddBatHeadTable(builder);

                    var batchNumberField = batHeadSource.GetField("BATNUMB", "batchNumber");
                    filter.AddFilter(batchNumberField, displayMode, columnType, filterValue);
                    return true;
                case ExplorerCustomField.QaQcBatchTest:
                    if (batHeadSource == null)
                        AddBatHeadTable(builder);

                    var batchTestField = batHeadSource.GetField("BATTEST", "batchTest");
                    filter.AddFilter(batchTestField, displayMode, columnType, filterValue);
                    return true;
                case ExplorerCustomField.QaQcBatchDate:
                    if (batHeadSource == null)
                        AddBatHeadTable(builder);

                    var batchDateField = batHeadSource.GetField("BATDATE", "batchDate");
                    filter.AddFilter(batchDateField, displayMode, columnType, filterValue);
                    return true;
                case ExplorerCustomField.QaQcBatchUser:
                    if (batHeadSource == null)
                        AddBatHeadTable(builder);

                    var batchUserField = batHeadSource.GetField("BATUSER", "batchUser");
                    filter.AddFilter(batchUserField, displayMode, columnType, filterValue);
                    return true;
                case ExplorerCustomField.QaQcSample:
                    if (batHeadSource == null)
                        AddBatHeadTable(builder);

                    var batchQASampleField = batHeadSource.GetField("QASAMP", "batchNumber");
                    filter.AddFilter(batchQASampleField, displayMode, columnType, filterValue);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Inner-joins BATSAMPS on the sample and BATHEAD on the batch name, so samples in no batch
        /// drop out. The aliases are fixed, which is why callers call this only while batHeadSource
        /// is still null.
        /// </summary>
        private void AddBatHeadTable(QBuilder builder)
        {
            builder.AddSource(QJoin.Inner, "BATSAMPS", "bS", "bS.BSAMPNO = dms.SAMPNO");
            batHeadSource = builder.AddSource(QJoin.Inner, "BATHEAD", "bH", "bS.BATNAME = bH.BATNAME");
        }
    }
}
