/*
 * Builds the SQL for a page of workload-queue samples as two nested queries. BuildQuery fills an
 * inner builder that reads SAMPLE with left joins to user fields and the first comment, and
 * applies the caller's filters, department, status, sample-id, retention and ownership conditions.
 * It then wraps that text as the subquery "qinr" in this outer builder, which adds sorting, a
 * per-group count and joins for the collector's photo, active state and state sort order. The
 * query is assembled only when ToString is called, and both builders write parameters into the
 * same DynamicParameters object.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.WorkloadQueueModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Because BuildQuery adds sources, selects and filters each time it runs, the builder is meant
    /// to be rendered once per instance.
    /// </summary>
    public class WorkloadQueueSamplesQueryBuilder : QBuilder
    {
        private readonly IEnumerable<FieldModel> _fields;
        /// <summary>
        /// Not readonly because BuildQuery replaces a currentState sort with the joined
        /// "stateSortOrder" column.
        /// </summary>
        private string _sortField;
        private readonly SortOrder _sortOrder;
        private readonly string _groupField;
        private readonly SortOrder _groupOrder;
        private readonly int? _userId;
        private readonly DateTime _retainDate;
        private readonly IDictionary<string, object> _filterContext;
        private readonly NullFilterable<string> _sampleDepartment;
        private readonly NullFilterable<string> _sampleStatus;
        private readonly bool _useCollected;
        private readonly string _violationSQLFilter;
        private readonly string _analysesCountSql;
        private readonly string _analysesCompletedCountSql;
        private readonly string _anlDoneTimeSQL;
        private readonly List<string> _inValidSampleStates;
        /// <summary>
        /// Boolean literals for the target database: the strings 'true'/'false' on Oracle and BIT
        /// casts elsewhere, so both sides of a comparison have the same type.
        /// </summary>
        private string boolTrue;
        private string boolFalse;
        private QSource SamplesSource;
        private QSource UserFieldsSource;
        private QSource InnerSource;
        /// <summary>
        /// Builds the inner query over SAMPLE. It is given this builder's DynamicParameters, so
        /// parameters it adds are bound when the outer SQL runs.
        /// </summary>
        QBuilder innerBuilder;
        private FieldMapRecord colPaused;
        private FieldMapRecord colOkToCollect;
        private FieldMapRecord violation;
        private FieldMapRecord comment;
        private readonly string _overAllDueDateSQL;
        IEnumerable<string> _sampleIds = new List<string>();

        public WorkloadQueueSamplesQueryBuilder(DynamicParameters dynamicParameters,
            bool isOracle,
            IEnumerable<FieldModel> fields,
            PageRequest<WorkloadQueueSamplesFilter> request,
            bool useCollected,
            int? userId,
            DateTime retainDate,
            IEnumerable<string> inValidSampleStates) : base(dynamicParameters, isOracle)
        {
            // Counts are correlated subqueries on the outer sample alias "s", so they are valid
            // only inside the inner query.
            _analysesCountSql = "(SELECT COUNT(1) FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO) AS analysesTotalCount";
            // NULLIF turns a status of 0 into NULL, and NULL != 0 is not true, so only analyses
            // whose status is set and non-zero count as completed; statuses NULL, 0 and 3 give a
            // count of 1.
            _analysesCompletedCountSql = "(SELECT COUNT(1) FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO AND NULLIF(a.ASTATUS, 0) != 0) AS analysesCompletedCount";
            // Latest analysis date of the sample; it is NULL when the sample has no analyses.
            _anlDoneTimeSQL = "(SELECT MAX(ASDATE) FROM ANALYSIS WHERE SAMPNO = s.SAMPNO)";
            colPaused = SampleMapping.Map[SampleField.Paused];
            colOkToCollect = SampleMapping.Map[SampleField.Oktocollect];
            violation = ResultMapping.Map[ResultField.ViolationType];
            comment = SampleMapping.Map[SampleField.Comment];
            // The overall due date is the earliest, over the sample's analyses, of the sample and
            // analysis due dates; an analysis adds none if either date is missing.
            _overAllDueDateSQL = "(SELECT MIN(CASE WHEN s.DUEDATE IS NULL OR a.ADUEDATE IS NULL THEN NULL ELSE CASE WHEN s.DUEDATE < a.ADUEDATE THEN s.DUEDATE ELSE a.ADUEDATE END END) FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO)";

            _fields = fields;
            _sortField = request.SortField;
            _sortOrder = request.SortOrder;
            // The request filter is cast to WorkloadQueueFilter for the group, context and
            // department settings; with a null filter these stay null and the group order defaults
            // to ascending.
            _groupField = ((WorkloadQueueFilter)request.Filter)?.GroupField;
            _groupOrder = ((WorkloadQueueFilter)request.Filter)?.GroupOrder ?? SortOrder.Asc;
            _userId = userId;
            _retainDate = retainDate;
            _filterContext = ((WorkloadQueueFilter)request.Filter)?.ContextFilter;
            _sampleDepartment = ((WorkloadQueueFilter)request.Filter)?.SampleDepartment;
            _sampleStatus = request.Filter?.SampleStatus;
            // Empty or null sample ids are dropped here, so a list holding only blanks adds no IN
            // filter later.
            _sampleIds = request.Filter?.SampleIds?.Where(s => !string.IsNullOrEmpty(s));
            _useCollected = useCollected;
            innerBuilder = new QBuilder(DynamicParameters, IsOracle);
            boolTrue = IsOracle ? "'true'" : "CAST(1 AS BIT)";
            boolFalse = IsOracle ? "'false'" : "CAST(0 AS BIT)";
            // MAX over no rows is NULL and NULL > 0 is not true, so a sample without results
            // reports no violations.
            _violationSQLFilter = "CASE WHEN (SELECT MAX(VIOLTYPE) AS MAX_VIOLTYPE FROM RESULT WHERE SAMPNO = s.Sampno) > 0 THEN " + boolTrue + " ELSE " + boolFalse + " END";
            _inValidSampleStates = inValidSampleStates?.ToList();


        }

        /// <summary>
        /// Assembles the whole query first, because the base builder renders only what has been
        /// added to it.
        /// </summary>
        public override string ToString()
        {
            BuildQuery();
            return base.ToString();
        }

        /// <summary>
        /// Steps run in a fixed order: SamplesSource must exist before the additional and
        /// predefined filters use it, and every inner select and filter must be added before the
        /// inner builder is turned into text, since later changes to it would not reach the
        /// captured string.
        /// </summary>
        private void BuildQuery()
        {
            SamplesSource = innerBuilder.AddSource("SAMPLE", "s");
            FillSource(SamplesSource, "SAMPLE");
            ApplyAdditionalFilter(SamplesSource, "SAMPLE");
            UserFieldsSource = innerBuilder.AddSource(QJoin.Left, "SUSERFLDS", "uf", "s.SAMPNO = uf.SAMPNO");
            FillSource(UserFieldsSource, "SUSERFLDS");
            innerBuilder.AddSelect(_violationSQLFilter + " AS hasViolations");
            innerBuilder.AddSelect(_anlDoneTimeSQL + " AS anlDoneTime");

            // hasViolations is listed among the combined fields, so FillSource does not filter on
            // it; the filter is applied here on the computed expression. On Oracle the value is
            // lowercased to match the 'true'/'false' literals.
            if (_filterContext?.Keys.Contains("hasViolations") == true && _filterContext["hasViolations"] != null)
            {
                var violationValue = _filterContext["hasViolations"].ToString();
                var paramName = innerBuilder.GetFilter().AddParameterValue("violation", IsOracle ? violationValue.ToLowerInvariant() : violationValue);
                innerBuilder.GetFilter().AddExpression(_violationSQLFilter + " = " + paramName);
            }

            // The two counting subqueries run only when the caller asks for the analysesCompleted
            // field.
            if (_fields.Any(x => x.FieldName == "analysesCompleted"))
            {
                innerBuilder.AddSelect(_analysesCountSql);
                innerBuilder.AddSelect(_analysesCompletedCountSql);
            }

            // Paused and OK-to-collect are turned into booleans: NULL stays NULL, 0 becomes false
            // and any other value becomes true.
            innerBuilder.AddSelect("CASE WHEN " + colPaused.QueryAlias + " IS NULL THEN NULL ELSE CASE WHEN " + colPaused.QueryAlias + " = 0 THEN " + boolFalse + " ELSE " + boolTrue + " END END AS " + colPaused.WebName);
            innerBuilder.AddSelect("CASE WHEN " + colOkToCollect.QueryAlias + " IS NULL THEN NULL ELSE CASE WHEN " + colOkToCollect.QueryAlias + " = 0 THEN " + boolFalse + " ELSE " + boolTrue + " END END AS " + colOkToCollect.WebName);

            // Only the comment numbered 1 of a SAMPLE object is joined, so each sample gets at
            // most one comment row from this join.
            var commentsSource = innerBuilder.AddSource(QJoin.Left, "LABOBJCOMMENTS", "c", "s.SAMPNO = c.OBJID AND c.OBJTYPE = 'SAMPLE' and c.COMMENTNUMB = 1");
            // Oracle folds unquoted identifiers to upper case, so the comment alias is quoted
            // there to keep its case; the group and sort branches below quote it in the same way.
            if (IsOracle)
                commentsSource.GetField(SampleMapping.Map[SampleField.Comment].ColumnName, "\"" + SampleMapping.Map[SampleField.Comment].QueryAlias + "\"").Select();
            else
                commentsSource.GetField(SampleMapping.Map[SampleField.Comment].ColumnName, SampleMapping.Map[SampleField.Comment].QueryAlias).Select();

            ApplyPredefinedFilter();

            // Rendered now, while the outer builder is still empty, so the inner query appears as
            // a derived table named qinr.
            string innerQuery = innerBuilder.ToString();
            InnerSource = AddSource("(" + innerQuery + ")", "qinr");

            // The group field's sort is added before the requested sort, so rows are ordered by
            // group first. It uses the request's sort direction.
            if (!string.IsNullOrEmpty(_groupField))
            {
                var fieldModelGrpBy = _fields.FirstOrDefault(x => x.FieldName.Equals(_groupField));
                if (fieldModelGrpBy != null)
                {
                    if (IsOracle && fieldModelGrpBy.FieldName.Equals(SampleMapping.Map[SampleField.Comment].QueryAlias))
                    {
                        InnerSource.GetField("\"" + SampleMapping.Map[SampleField.Comment].QueryAlias + "\"").Sort(_sortOrder.GetTitle());
                    }
                    else
                    {
                        InnerSource.GetField(fieldModelGrpBy.FieldName).Sort(_sortOrder.GetTitle());
                    }

                    // Every other group field gets a window count of rows sharing its value. For
                    // example, three rows with department "A" each show groupCount 3.
                    if (!fieldModelGrpBy.FieldName.Equals("dueStatus"))
                    {
                        AddSelect("COUNT(" + fieldModelGrpBy.FieldName + ") OVER(PARTITION BY " + fieldModelGrpBy.FieldName + ") AS groupCount");
                    }
                }
            }

            // A sort field that is not among the requested fields is ignored, and the default sort
            // applies.
            if (!string.IsNullOrEmpty(_sortField))
            {
                var fieldModelSortBy = _fields.FirstOrDefault(f => f.FieldName.Equals(_sortField));
                if (fieldModelSortBy != null)
                {
                    // The current state is sorted by its StateMaster sort order rather than by
                    // name. That column comes from the stM join added below.
                    if (_sortField.Equals(SampleMapping.Map[SampleField.CurrentState].WebName))
                    {
                        _sortField = "stateSortOrder";
                        InnerSource.GetField(_sortField).Sort(_sortOrder.GetTitle());
                    }
                    else if (IsOracle && fieldModelSortBy.FieldName.Equals(SampleMapping.Map[SampleField.Comment].QueryAlias))
                    {
                        InnerSource.GetField("\"" + SampleMapping.Map[SampleField.Comment].QueryAlias + "\"").Sort(_sortOrder.GetTitle());
                    }
                    else
                    {
                        InnerSource.GetField(fieldModelSortBy.FieldName).Sort(_sortOrder.GetTitle());
                    }

                }
            }

            // Runs after the group and sort handling, so the defaults apply only when neither
            // added a sort.
            SetDefaultSort();
            AddSelect("ue1.DefaultPhoto AS defaultSampleCollectorPhoto");
            AddSelect("up1.Path AS sampleCollectorImageLink");
            AddSelect("CASE WHEN uh1.CURRENT_STATE = 'ACTIVE' THEN " + boolTrue + " ELSE " + boolFalse + " END AS sampleCollectorCurrentStateIsActive");
            AddSelect("stM.SortOrder as stateSortOrder");
            AddSelect("qinr.*");
            // The outer joins refer to qinr columns by their bare aliases (sampleCollector,
            // currentState). A collector with no user, extension or upload yields NULL photo and
            // link and false for the active flag.
            AddSource(QJoin.Left, "USERHEAD", "uh1", "uh1.INITIALS = sampleCollector");
            AddSource(QJoin.Left, "CIM_UserExtensions", "ue1", "uh1.UNUMBER = ue1.Id");
            AddSource(QJoin.Left, "CIM_Uploads", "up1", "ue1.UploadId = up1.Id");
            AddSource(QJoin.Left, "(select * from StateMaster where ObjectType = 'SAMPLE')", "stM", "stM.StateName = currentState");
        }


        /// <summary>
        /// Handles one table: it adds a filter for each context key that names a requested field of
        /// that table, then selects that table's requested columns.
        /// </summary>
        private void FillSource(QSource source, string tableName)
        {
            FieldModel[] fields = _fields.Where(f => f.TableName == tableName).ToArray();
            // These columns are selected elsewhere as computed expressions or from the comment
            // join. They are matched by column name or field name in the select loop.
            var excludedColumns = new List<string>
            {
                colPaused.ColumnName,
                "collection",
                colOkToCollect.ColumnName,
                violation.ColumnName,
                comment.ColumnName,
                "anlDoneTime"
            };
            var booleanFields = new List<string>
            {
                colPaused.WebName,
                colOkToCollect.WebName,
                "hasViolations"
            };
            // Fields backed by subqueries instead of columns. They are compared by equality to
            // their expression, and hasViolations is handled in BuildQuery.
            var combinedFields = new List<string>
            {
                "overAllDueDate",
                "hasViolations",
                "anlDoneTime"
            };
            if (_filterContext != null)
            {
                foreach (var filterKey in _filterContext.Keys)
                {
                    var fieldModel = fields.FirstOrDefault(x => x.FieldName.Equals(filterKey));
                    if (fieldModel != null)
                    {
                        // The field is looked up only to build the filter; getting it here does
                        // not add it to the select list.
                        var newField = source.GetField(fieldModel.ColumnName, fieldModel.FieldName);
                        var value = _filterContext[filterKey];
                        if (value != null)
                        {
                            if (combinedFields.Contains(fieldModel.FieldName))
                            {
                                switch (fieldModel.FieldName)
                                {
                                    case "overAllDueDate":
                                        {
                                            var paramName = innerBuilder.GetFilter().AddParameterValue("overAllDueDate", value.ToString());
                                            innerBuilder.GetFilter().AddExpression(_overAllDueDateSQL + " = " + paramName);
                                        }
                                        break;
                                    case "anlDoneTime":
                                        {
                                            var paramName = innerBuilder.GetFilter().AddParameterValue("anlDoneTime", value.ToString());
                                            innerBuilder.GetFilter().AddExpression(_anlDoneTimeSQL + " = " + paramName);
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // Boolean filter values are converted to the stored form: a bool
                                // for SQL Server, and "-1" or "0" for Oracle, where "TRUE" in any
                                // case becomes "-1".
                                if (booleanFields.Contains(fieldModel.FieldName))
                                {
                                    if (!IsOracle)
                                        value = TypeUtils.Cast<bool>(value);
                                    else
                                        value = value.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase) ? "-1" : "0";
                                }

                                // If the display mode title cannot be parsed, displayMode keeps
                                // the enum's default value and the switch is decided by that
                                // value.
                                EnumUtils.TryGetByTitle(fieldModel.DisplayMode, out DisplayMode displayMode);

                                // Each matched case ends with continue, which moves to the next
                                // filter key. Modes without a case fall through to the LIKE filter
                                // after the switch.
                                switch (displayMode)
                                {
                                    case DisplayMode.Date:
                                    case DisplayMode.DueDate:
                                        // A date filter whose value is not a DateRange is dropped
                                        // instead of being applied as text.
                                        if (!(value is DateRange dateRange)) continue;
                                        innerBuilder.GetFilter().AddBetween(newField, dateRange.StartDate, dateRange.EndDate);
                                        continue;
                                    case DisplayMode.Range:
                                        if (!(value is Range<object> range)) continue;
                                        innerBuilder.GetFilter().AddBetween(newField, range.From, range.To);
                                        continue;
                                    case DisplayMode.Lookup:
                                        var values = value as IEnumerable<object>;
                                        // A single value or an empty list is replaced by the
                                        // value's own text, so IN never receives an empty list,
                                        // which would be invalid SQL.
                                        if (values == null || !values.Any())
                                            values = new[] { value.ToString() };
                                        innerBuilder.GetFilter().AddIn(newField, values);
                                        continue;
                                    case DisplayMode.Boolean:
                                        innerBuilder.GetFilter().AddEqual(newField, value.ToString());
                                        continue;
                                }

                                innerBuilder.GetFilter().AddLike(newField, value.ToString());
                            }
                        }
                    }
                }
            }
            // Every requested field of the table is selected unless excluded, whether or not it is
            // also being filtered.
            foreach (var fieldModel in fields)
            {
                if (!excludedColumns.Contains(fieldModel.ColumnName) && !excludedColumns.Contains(fieldModel.FieldName))
                {
                    source.GetField(fieldModel.ColumnName, fieldModel.FieldName).Select();
                }
            }
        }


        /// <summary>
        /// A department filter is added only when a requested field of this table maps to the
        /// department column. The status and id filters always target SamplesSource, so this is
        /// called only for SAMPLE.
        /// </summary>
        private void ApplyAdditionalFilter(QSource source, string tableName)
        {
            FieldModel[] fields = _fields.Where(f => f.TableName == tableName).ToArray();

            if (!string.IsNullOrEmpty(_sampleDepartment))
            {
                var fieldModelSampleDepartment = fields.FirstOrDefault(x => x.ColumnName.Equals(SampleMapping.Map[SampleField.Department].ColumnName));
                if (fieldModelSampleDepartment != null)
                {
                    var newField = source.GetField(fieldModelSampleDepartment.ColumnName, fieldModelSampleDepartment.FieldName);
                    innerBuilder.GetFilter().AddEqual(newField, _sampleDepartment.Value);
                }
            }

            if (!string.IsNullOrEmpty(_sampleStatus))
            {
                innerBuilder.GetFilter().AddEqual(SamplesSource.GetField(SampleMapping.Map[SampleField.CurrentState].ColumnName), _sampleStatus.Value);
            }

            if (_sampleIds != null && _sampleIds.Any())
            {
                // Duplicate ids are removed before building the IN list.
                var sampleIds = _sampleIds.Distinct();
                innerBuilder.GetFilter().AddIn(SamplesSource.GetField(SampleMapping.Map[SampleField.Sampno].ColumnName), sampleIds);
            }
        }

        /// <summary>
        /// Always-applied conditions: the sample is not disabled, it is not in an excluded state
        /// unless it was completed after the retain date, and it satisfies the ownership expression
        /// for the user (the parameter may be null).
        /// </summary>
        private void ApplyPredefinedFilter()
        {
            var retainDateParamName = innerBuilder.GetFilter().AddParameterValue("retainDate", _retainDate);
            innerBuilder.GetFilter().AddEqual(SamplesSource.GetField(SampleMapping.Map[SampleField.Disabled].ColumnName), 0);
            // With no excluded states the list becomes '' so NOT IN stays valid SQL. Otherwise
            // each state becomes its own parameter, invalidState0, invalidState1 and so on.
            var invalidStatesSql = _inValidSampleStates == null || _inValidSampleStates.Count == 0
                ? "''"
                : string.Join(", ", _inValidSampleStates.Select((state, index) => innerBuilder.GetFilter().AddParameterValue("invalidState" + index, state)));
            innerBuilder.GetFilter().AddExpression("(s.CURRENT_STATE NOT IN (" + invalidStatesSql + ")) OR (s.COMPLETEDATE > " + retainDateParamName + ")");
            var userIdParamName = innerBuilder.GetFilter().AddParameterValue("userId", _userId);
            innerBuilder.GetFilter().AddExpression(OwnershipsQGen.GetSmpOwnSql("s", userIdParamName));
        }

        /// <summary>
        /// With no sort requested, rows are ordered by state sort order ascending and then by
        /// sample number descending, so the newest samples come first within each state.
        /// </summary>
        private void SetDefaultSort()
        {
            if (!HasSort())
            {
                InnerSource.GetField("stateSortOrder").Sort(SortOrder.Asc.GetTitle());
                InnerSource.GetField(SampleMapping.Map[SampleField.Sampno].QueryAlias).Sort(SortOrder.Desc.GetTitle());
            }
        }
    }
}
