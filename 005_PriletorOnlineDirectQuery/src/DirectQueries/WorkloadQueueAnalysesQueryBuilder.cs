/*
 * Builds the SQL text for a paged list of pending analyses and their samples, in two levels. An
 * inner QBuilder starts from an ANALYSIS subquery that adds per-user access and training flags. It
 * joins SAMPLE, SUSERFLDS and the first sample comment, and applies the request's context filters,
 * the additional filter and fixed status and ownership filters. The rendered inner query is
 * wrapped by this outer builder as "qinr", which adds dueStatus, grouping, sorting and joins for
 * collector and analyst photos and state order. ToString runs BuildQuery. The sources it creates
 * must exist before the filters and sorts that reference them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.WorkloadQueueModels;

namespace Priletor.Online.DirectQuery.DirectQueries
{
	/// <summary>
	/// Both builders share one DynamicParameters set, so parameters added through either filter end
	/// up in the same executed command.
	/// </summary>
	public class WorkloadQueueAnalysesQueryBuilder: QBuilder
	{
		/// <summary>
		/// Column metadata for the requested view; only listed fields are selected, and context,
		/// group and sort keys count only when they equal a FieldName here.
		/// </summary>
		private readonly IEnumerable<FieldModel> _fields;
		/// <summary>
		/// Not readonly because a current-state sort is redirected to "stateSortOrder" while
		/// building.
		/// </summary>
		private string _sortField;
		private readonly SortOrder _sortOrder;
		private readonly int? _userId;
		/// <summary>
		/// Map records for columns that are rendered by dedicated expressions or skipped in
		/// FillSource instead of being selected raw.
		/// </summary>
		private readonly FieldMapRecord colPaused = SampleMapping.Map[SampleField.Paused];
		private readonly FieldMapRecord colOkToCollect = SampleMapping.Map[SampleField.Oktocollect];
		private readonly FieldMapRecord violation = ResultMapping.Map[ResultField.ViolationType];
		private readonly FieldMapRecord comment = SampleMapping.Map[SampleField.Comment];
		private readonly NullFilterable<string> _sampleDepartment;
		private readonly WorkloadQueueAnalysesFilter _additionalFilter;
		/// <summary>
		/// Earlier of the sample and analysis due dates, NULL when either is missing; for example a
		/// sample due on day 5 and an analysis due on day 3 give day 3. Correlated on aliases s and
		/// a, so it is only valid inside the inner query.
		/// </summary>
		private readonly string _overAllDueDateSQL = "CASE WHEN s.DUEDATE IS NULL OR a.ADUEDATE IS NULL THEN NULL ELSE CASE WHEN s.DUEDATE < a.ADUEDATE THEN s.DUEDATE ELSE a.ADUEDATE END END";
		/// <summary>
		/// Latest ASDATE over every analysis of the same sample, not just the current row.
		/// </summary>
		private readonly string _anlDoneTimeSQL = "(SELECT MAX(ASDATE) FROM ANALYSIS WHERE SAMPNO = s.SAMPNO)";

		/// <summary>
		/// request.Filter may be null; then group, context, department and additional filter are
		/// null and the group order is the enum default.
		/// </summary>
		public WorkloadQueueAnalysesQueryBuilder(
			DynamicParameters dynamicParameters, bool isOracle,
			IEnumerable<FieldModel> fields,
			PageRequest<WorkloadQueueAnalysesFilter> request, int? userId
			): base(dynamicParameters, isOracle)
		{
			_fields = fields;
			_sortField = request.SortField;
			_sortOrder = request.SortOrder;
			_userId = userId;
			_groupField = request.Filter?.GroupField;
			_groupOrder = request.Filter?.GroupOrder ?? default;
			_filterContext = request.Filter?.ContextFilter;
			_sampleDepartment = request.Filter?.SampleDepartment;
			_additionalFilter = request.Filter;
			// Boolean literals per dialect: Oracle gets the strings 'true'/'false', SQL Server
			// gets BIT casts, so every CASE that yields a flag has one consistent type.
			boolTrue = IsOracle ? "'true'" : "CAST(1 AS BIT)";
			boolFalse = IsOracle ? "'false'" : "CAST(0 AS BIT)";
			// The inner builder reuses this builder's parameters, which is why placeholders
			// created on its filter also work in outer expressions.
			innerBuilder = new QBuilder(DynamicParameters, IsOracle);
			// One comma-separated string of batch names per sample. Oracle aggregates BATSAMPS
			// with LISTAGG. SQL Server joins BATHEAD, restricts to batches whose BATTEST equals
			// the analysis code, concatenates with FOR XML PATH and strips the leading ", " with
			// STUFF, so batches B1 and B2 give "B1, B2".
			_qaQcBatchIdSQL = IsOracle
				? "(SELECT LISTAGG(b.BATNAME, ', ') WITHIN GROUP (ORDER BY b.BATNAME) AS qAQcBatchId FROM (SELECT BSAMPNO, BATNAME, ROW_NUMBER() OVER (PARTITION BY BSAMPNO ORDER BY BATNAME) AS RN FROM BATSAMPS) b WHERE b.BSAMPNO = s.SAMPNO GROUP BY b.BSAMPNO)"
				: @"STUFF((SELECT ', '+ BATNAMEDS from (SELECT DISTINCT (BATHEAD.BATNAME) as BATNAMEDS FROM BATHEAD, BATSAMPS WHERE BATSAMPS.BSAMPNO = s.SAMPNO AND BATTEST = a.ACODE AND BATHEAD.BATNAME = BATSAMPS.BATNAME) a FOR XML PATH('')), 1, 2, N'')";
		}

		/// <summary>
		/// Each call runs BuildQuery, which adds sources, selects and parameters to this builder
		/// before it is rendered.
		/// </summary>
		public override string ToString()
		{
			BuildQuery();
			return base.ToString();
		}

		/// <summary>
		/// Assigned in BuildQuery; ApplyPredefinedFilter needs AnalysesSource and SamplesSource,
		/// and the sort code needs InnerSource.
		/// </summary>
		private QSource AnalysesSource, SamplesSource, UserFieldsSource, InnerSource;
		private QBuilder innerBuilder;
		private string boolTrue, boolFalse, _qaQcBatchIdSQL;
		/// <summary>
		/// Not readonly because grouping by current state is redirected to "stateSortOrder".
		/// </summary>
		private NullFilterable<string> _groupField;
		private readonly SortOrder _groupOrder;
		/// <summary>
		/// Column filters keyed by web field name; a null value for a key means no filter.
		/// </summary>
		private readonly IDictionary<string, object> _filterContext;

		private void BuildQuery()
		{
			// Without field metadata nothing is added and the builder is rendered as it stands.
			if (_fields == null) return;
			
			// True when any result row of the sample has VIOLTYPE above zero; a sample with no
			// results gives MAX NULL, the comparison fails and the flag is false.
			var hasViolations = $"CASE WHEN (SELECT MAX(VIOLTYPE) AS MAX_VIOLTYPE FROM RESULT WHERE SAMPNO = s.SAMPNO) > 0 THEN {boolTrue} ELSE {boolFalse} END";
			// One row per analysis whose code does not start with '#', extended with
			// AnalysisAccessRight and the analyst-check flags. A SYSMGR option counts as on when
			// SYSMGRBVAL is -1. Both variants read the UserName and UserId parameters, so these
			// must already be in DynamicParameters.
			var tspsQuery = IsOracle
				? QueryUtils.ConvertToOracle(@"
SELECT
    an.*,

    CASE
        WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = 0
            OR aeo.UserId IS NOT NULL
            OR aso.UserId IS NOT NULL
            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0 AND NULLIF(RTRIM(an.AOWNER), '') IS NULL AND NULLIF(RTRIM(an.AREADOWNER), '') IS NULL
        THEN 0
        WHEN
            aro.UserId IS NOT NULL
        THEN 1
        ELSE 2
    END AS AnalysisAccessRight, /* possible values: 0 - edit owner or super owner, 1 - read owner, 2 - not owner */

    (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_TEST') AS AnalystByTestIsActive,

    (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_METHOD') AS AnalystByMethodIsActive,

    CASE 
        WHEN EXISTS (
            SELECT ats.ACODE 
            FROM ANLTESTS ats 
            WHERE
                ats.INITIALS = @UserName 
                AND (ats.ACODE = an.ACODE OR ats.ACODE = 'ALLTESTS') 
                AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_DATE' AND SYSMGRBVAL = -1) OR ats.EXPDATE >= dbo.GETLOCALDATE())
            )
        THEN 1 
        ELSE 0
    END AS UserIsAnalystByTest,

    CASE
        WHEN 
            EXISTS (SELECT 1 FROM ANALYSTS WHERE INITIALS = @UserName AND STATUS = 1) 
            OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_STATUS' AND SYSMGRBVAL = -1) 
        THEN 1
        ELSE 0 
    END AS UserIsAnalystByStatus,

    CASE
        WHEN EXISTS (
            SELECT 1 FROM CIM_AnlMethods anlM 
            WHERE 
                anlM.Method = an.AREF 
                AND anlM.INITIALS = @UserName 
                AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_DATE' AND SYSMGRBVAL = -1)
                    OR anlM.EXPDATE >= dbo.GETLOCALDATE())
            )
        THEN 1
        ELSE 0
    END AS UserIsAnalystByMethod,
    
    CASE
        WHEN 
            NULLIF(an.AREF, '') IS NULL 
            AND NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'METHOD_PESSIMISTIC' AND SYSMGRBVAL = -1) 
        THEN 1 
        ELSE 0 
    END AS UserIsAnalystByMethodPessimistic
FROM
    ANALYSIS an
    LEFT JOIN CIM_USERGROUPS aeo ON an.AOWNER = aeo.GROUPNAME AND aeo.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS aso ON aso.GROUPNAME = 'SUPER_OWNER' AND aso.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS aro ON an.AREADOWNER = aro.GROUPNAME AND aro.USERID = @UserId
WHERE
    an.ACODE NOT LIKE '#%'
")
				: @"
SELECT
    an.*,

    CASE
        WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = 0
            OR aeo.UserId IS NOT NULL
            OR aso.UserId IS NOT NULL
            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0 AND NULLIF(RTRIM(an.AOWNER), '') IS NULL AND NULLIF(RTRIM(an.AREADOWNER), '') IS NULL
        THEN 0
        WHEN
            aro.UserId IS NOT NULL
        THEN 1
        ELSE 2
    END AS AnalysisAccessRight, /* possible values: 0 - edit owner or super owner, 1 - read owner, 2 - not owner */

    (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_TEST') AS AnalystByTestIsActive,

    (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_METHOD') AS AnalystByMethodIsActive,

    CASE 
        WHEN EXISTS (
            SELECT ats.ACODE 
            FROM ANLTESTS ats 
            WHERE
                ats.INITIALS = @UserName 
                AND (ats.ACODE = an.ACODE OR ats.ACODE = 'ALLTESTS') 
                AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_DATE' AND SYSMGRBVAL = -1) OR ats.EXPDATE >= dbo.GETLOCALDATE())
            )
        THEN 1 
        ELSE 0
    END AS UserIsAnalystByTest,

    CASE
        WHEN 
            EXISTS (SELECT 1 FROM ANALYSTS WHERE INITIALS = @UserName AND STATUS = 1) 
            OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_STATUS' AND SYSMGRBVAL = -1) 
        THEN 1
        ELSE 0 
    END AS UserIsAnalystByStatus,

    CASE
        WHEN EXISTS (
            SELECT 1 FROM CIM_AnlMethods anlM 
            WHERE 
                anlM.Method = an.AREF 
                AND anlM.INITIALS = @UserName 
                AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_DATE' AND SYSMGRBVAL = -1)
                    OR anlM.EXPDATE >= dbo.GETLOCALDATE())
            )
        THEN 1
        ELSE 0
    END AS UserIsAnalystByMethod,
    
    CASE
        WHEN 
            NULLIF(an.AREF, '') IS NULL 
            AND NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'METHOD_PESSIMISTIC' AND SYSMGRBVAL = -1) 
        THEN 1 
        ELSE 0 
    END AS UserIsAnalystByMethodPessimistic
FROM
    ANALYSIS an
    LEFT JOIN CIM_USERGROUPS aeo ON an.AOWNER = aeo.GROUPNAME AND aeo.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS aso ON aso.GROUPNAME = 'SUPER_OWNER' AND aso.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS aro ON an.AREADOWNER = aro.GROUPNAME AND aro.USERID = @UserId
WHERE
    an.ACODE NOT LIKE '#%'
";
			// The subquery gets alias "a"; FillSource then adds its ANALYSIS columns and the
			// context filters for them.
			AnalysesSource = innerBuilder.AddSource("(" + tspsQuery + ")", "a");
			FillSource(AnalysesSource, "ANALYSIS");
			// The access right is selected explicitly so it reaches the outer query through
			// qinr.*.
			AnalysesSource.GetField("AnalysisAccessRight").Select();
			// AND binds tighter than OR, so the flag is 1 when the status check passes and either
			// no test or method check is active, or an active check is satisfied. With the test
			// check active, no matching ANLTESTS row and the method check off, the result is 0.
			innerBuilder.AddSelect("CASE WHEN a.UserIsAnalystByStatus = 1 AND (a.AnalystByMethodIsActive = 0 AND a.AnalystByTestIsActive = 0 OR a.AnalystByTestIsActive = 1 AND a.UserIsAnalystByTest = 1 OR a.AnalystByMethodIsActive = 1 AND a.UserIsAnalystByMethodPessimistic = 1 OR a.AnalystByMethodIsActive = 1 AND a.UserIsAnalystByMethod = 1) THEN 1 ELSE 0 END AS PersonnelTrainingRules");
			// Runs after the analysis source exists because its filters reference fields of that
			// source.
			ApplyAdditionalAnalysisFilter(AnalysesSource);

			// Inner join, so analyses without a matching sample row are dropped.
			SamplesSource = innerBuilder.AddSource(QJoin.Inner, "SAMPLE", "s", "a.SAMPNO = s.SAMPNO");
			FillSource(SamplesSource, "SAMPLE");
			ApplyAdditionalFilter(SamplesSource);

			// Left join keeps samples that have no user-field row.
			UserFieldsSource = innerBuilder.AddSource(QJoin.Left, "SUSERFLDS", "uf", "s.SAMPNO = uf.SAMPNO");
			FillSource(UserFieldsSource, "SUSERFLDS");

			innerBuilder.AddSelect(hasViolations + " AS hasViolations");

			// The context value is compared to the same CASE expression that is selected; Oracle
			// values are lowercased so "True" matches the 'true' literal.
			if ((_filterContext?.Keys.Contains("hasViolations") ?? false) && _filterContext["hasViolations"] != null)
			{
				var violationValue = _filterContext["hasViolations"].ToString();
				var violationParam = innerBuilder.GetFilter().AddParameterValue("violation", IsOracle ? violationValue.ToLowerInvariant() : violationValue);
				innerBuilder.GetFilter().AddExpression($"{hasViolations} = {violationParam}");
			}

			// Computed columns are selected under fixed aliases so the outer query can sort, group
			// and test them by name.
			innerBuilder.AddSelect($"{_overAllDueDateSQL} AS overAllDueDate");
			innerBuilder.AddSelect($"{_anlDoneTimeSQL} AS anlDoneTime");
			innerBuilder.AddSelect($"{_qaQcBatchIdSQL} AS qaQcBatchId");

			// Only the comment with COMMENTNUMB 1 is joined. Oracle gets a quoted alias because
			// unquoted identifiers are folded to upper case there.
			var commentSource = innerBuilder.AddSource(QJoin.Left, "LABOBJCOMMENTS", "c", "s.SAMPNO = c.OBJID AND c.OBJTYPE = 'SAMPLE' and c.COMMENTNUMB = 1");
			if(IsOracle)
				commentSource.GetField(SampleMapping.Map[SampleField.Comment].ColumnName, "\"" + SampleMapping.Map[SampleField.Comment].QueryAlias + "\"").Select();
			else
				commentSource.GetField(SampleMapping.Map[SampleField.Comment].ColumnName, SampleMapping.Map[SampleField.Comment].QueryAlias).Select();
			// Thresholds are absolute UTC times: DueWarnHours 48 becomes now plus 48 hours; a
			// missing filter gives 0, so the threshold equals Now.
			DynamicParameters.Add("Now", DateTime.UtcNow);
			DynamicParameters.Add("DueWarnHours", DateTime.UtcNow.AddHours(_additionalFilter?.DueWarnHours ?? 0));
			DynamicParameters.Add("DueHours", DateTime.UtcNow.AddHours(_additionalFilter?.DueHours ?? 0));
			// The checks run in order: NULL gives NoValue, at or after the warn threshold gives
			// MoreDueWarnHours, before Now gives Overdue, before the DueHours threshold gives
			// DueHours, and before the warn threshold gives DueWarnHours. With DueHours 4 and
			// DueWarnHours 24, a date 10 hours ahead gives DueWarnHours.
			var overAllDueState =
				"CASE WHEN overAllDueDate is null THEN " + $"{(int) DueStatusEnum.NoValue}" + " ELSE\r\n" +
				$"                    CASE WHEN overAllDueDate >= {(IsOracle ? ":DueWarnHours" : "@DueWarnHours")} THEN " +
				$"{(int) DueStatusEnum.MoreDueWarnHours}" + " ELSE\r\n" +
				$"                        CASE WHEN overAllDueDate < {(IsOracle ? ":Now" : "@Now")} THEN " +
				$"{(int) DueStatusEnum.Overdue}" + " ELSE\r\n" +
				$"                            CASE WHEN overAllDueDate < {(IsOracle ? ":DueHours" : "@DueHours")} AND overAllDueDate >= {(IsOracle ? ":Now" : "@Now")} THEN " +
				$"{(int) DueStatusEnum.DueHours}" + " ELSE\r\n" +
				$"                                CASE WHEN overAllDueDate < {(IsOracle ? ":DueWarnHours" : "@DueWarnHours")} AND overAllDueDate >= {(IsOracle ? ":Now" : "@Now")} THEN " +
				$"{(int) DueStatusEnum.DueWarnHours}" +
				" \r\n                                END \r\n" +
				"                            END \r\n" +
				"                        END\r\n" +
				"                    END \r\n" +
				"                END as dueStatus";

			// Added to the outer builder because it reads the overAllDueDate alias exposed by
			// qinr.
			AddSelect(overAllDueState);
			// Any nonzero stored value becomes true and NULL stays NULL.
			innerBuilder.AddSelect($"CASE WHEN {colPaused.QueryAlias} IS NULL THEN NULL ELSE CASE WHEN {colPaused.QueryAlias} = 0 THEN {boolFalse} ELSE {boolTrue} END END AS {colPaused.WebName}");
			innerBuilder.AddSelect($"CASE WHEN {colOkToCollect.QueryAlias} IS NULL THEN NULL ELSE CASE WHEN {colOkToCollect.QueryAlias} = 0 THEN {boolFalse} ELSE {boolTrue} END END AS {colOkToCollect.WebName}");

			// Status, state and ownership filters are ANDed with the column filters already added.
			ApplyPredefinedFilter();

			// Rendered here; from this point on only the outer builder changes.
			var innerQuery = innerBuilder.ToString();

			InnerSource = AddSource("(" + innerQuery + ")", "qinr");
			// Grouping applies only when the group field names a requested field. Its sort is
			// added before the requested sort, and groupCount counts the rows sharing each group
			// value.
			if (!string.IsNullOrEmpty(_groupField?.Value))
			{
				var groupBy = _fields.FirstOrDefault(x => x.FieldName.Equals((string)_groupField));
				if (groupBy != null)
				{
					if (_groupField.Equals(SampleMapping.Map[SampleField.CurrentState].WebName))
					{
						_groupField = "stateSortOrder";
						InnerSource.GetField(_groupField.Value).Sort(_groupOrder.GetTitle());
						AddSelect($"COUNT({_groupField.Value}) OVER(PARTITION BY {_groupField.Value}) AS groupCount");
					}
					else
					{
						// Oracle needs the quoted comment alias because it was created quoted in
						// the inner query.
						if (IsOracle && groupBy.FieldName.Equals(SampleMapping.Map[SampleField.Comment].QueryAlias))
							InnerSource.GetField("\"" + SampleMapping.Map[SampleField.Comment].QueryAlias + "\"").Sort(_groupOrder.GetTitle());
						else
							InnerSource.GetField(groupBy.FieldName).Sort(_groupOrder.GetTitle());

						// No groupCount is added for dueStatus, which is computed in this outer
						// select rather than supplied by qinr.
						if (!groupBy.FieldName.Equals("dueStatus"))
							AddSelect($"COUNT({groupBy.FieldName}) OVER(PARTITION BY {groupBy.FieldName}) AS groupCount");
					}
				}
			}
			// A sort field that matches no requested field is ignored.
			if (!string.IsNullOrEmpty(_sortField))
			{
				var sortBy = _fields.FirstOrDefault(f => f.FieldName.Equals(_sortField));
				if (sortBy != null)
				{
					if (_sortField.Equals(SampleMapping.Map[SampleField.CurrentState].WebName))
					{
						_sortField = "stateSortOrder";
						InnerSource.GetField(_sortField).Sort(_sortOrder.GetTitle());
					}
					else
					{
						if(IsOracle && sortBy.FieldName.Equals(SampleMapping.Map[SampleField.Comment].QueryAlias))
							InnerSource.GetField("\"" + SampleMapping.Map[SampleField.Comment].QueryAlias + "\"").Sort(_sortOrder.GetTitle());
						else
							InnerSource.GetField(sortBy.FieldName).Sort(_sortOrder.GetTitle());
					}
						
				}
			}

			// Applies only when neither grouping nor the requested sort set an order.
			SetDefaultSort();

			// Collector and assigned-analyst photo, upload path and active flag, read from the
			// joins added below.
			AddSelect("ue1.DefaultPhoto AS defaultSampleCollectorPhoto");
			AddSelect("up1.Path AS sampleCollectorImageLink");
			AddSelect($"CASE WHEN uh1.CURRENT_STATE = 'ACTIVE' THEN {boolTrue} ELSE {boolFalse} END AS sampleCollectorCurrentStateIsActive");

			AddSelect("ue.DefaultPhoto AS defaultAnalysisAnalistPhoto");
			AddSelect("up.Path AS analysisAnalistImageLink");
			AddSelect($"CASE WHEN uh.CURRENT_STATE = 'ACTIVE' THEN {boolTrue} ELSE {boolFalse} END AS analysisAnalistCurrentStateIsActive");

			// Batched when the sample has any batch name at all.
			AddSelect($"CASE WHEN qaQcBatchId IS NOT NULL THEN {boolTrue} ELSE {boolFalse} END AS qaQcBatched");
			AddSelect("stM.SortOrder as stateSortOrder");

			// Passes through every inner column, including the computed and filtered ones.
			AddSelect("qinr.*");

			// Join conditions use the unqualified qinr columns sampleCollector,
			// analysis_assign_anl and currentState, so these must be among the selected field
			// aliases.
			AddSource(QJoin.Left, "USERHEAD", "uh1", "uh1.INITIALS = sampleCollector");
			AddSource(QJoin.Left, "CIM_UserExtensions", "ue1", "uh1.UNUMBER = ue1.Id");
			AddSource(QJoin.Left, "CIM_Uploads", "up1", "ue1.UploadId = up1.Id");
			AddSource(QJoin.Left, "USERHEAD", "uh", "uh.INITIALS = analysis_assign_anl");
			AddSource(QJoin.Left, "CIM_UserExtensions", "ue", "uh.UNUMBER = ue.Id");
			AddSource(QJoin.Left, "CIM_Uploads", "up", "ue.UploadId = up.Id");
			AddSource(QJoin.Left, "StateMaster", "stM", "stM.StateName = currentState");
		}

		/// <summary>
		/// Applies the context filters that belong to this table's fields and then selects its
		/// fields. A key whose field is in another table is skipped here, so each key is handled by
		/// the source that owns it.
		/// </summary>
		private void FillSource(QSource source, string tableName)
		{
			var fields = _fields.Where(f => f.TableName == tableName).ToArray();

			// Columns produced by dedicated expressions in BuildQuery; selecting them raw would
			// duplicate their aliases.
			var ignore = new List<string>
			{
				colPaused.ColumnName, colOkToCollect.ColumnName, violation.ColumnName,
				"overAllDueDate", "qaQcBatchId", "qaQcBatched", "dueStatus", comment.ColumnName, "anlDoneTime"
			};
			// Flag filters: Oracle turns "true" (any case) into "-1" and anything else into "0";
			// SQL Server casts the value to bool.
			var transformFilter = new List<string>
			{
				colPaused.WebName, colOkToCollect.WebName, violation.WebName, "qaQcBatched", "hasViolations"
			};
			// Fields whose filter must test an SQL expression rather than a table column.
			var needComputed = new List<string>
			{
				"qaQcBatched", "qaQcBatchId", "overAllDueDate", "hasViolations", "dueStatus", "anlDoneTime"
			};
			if (_filterContext != null)
			{
				foreach (var filterKey in _filterContext.Keys)
				{
					var filteredField = fields.FirstOrDefault(x => x.FieldName.Equals(filterKey));
					if (filteredField != null)
					{
						var field = source.GetField(filteredField.ColumnName, filteredField.FieldName);

						var value = _filterContext[filterKey];
						if (value != null)
						{
							if (transformFilter.Contains(filteredField.FieldName))
								value = IsOracle ? (value.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase) ? "-1" : "0") : TypeUtils.Cast<bool>(value);
							if (needComputed.Contains(filteredField.FieldName))
							{
								switch (filteredField.FieldName)
								{
									// The comparison is placed on the outer filter, where
									// qaQcBatched is defined; the parameter can be created on the
									// inner filter because the parameter set is shared.
									case "qaQcBatched":
										var bth = innerBuilder.GetFilter().AddParameterValue("isBatched", value.ToString());
										GetFilter().AddExpression($"qaQcBatched = {bth}");
										continue;
									case "qaQcBatchId":
										var bthId = innerBuilder.GetFilter().AddParameterValue("qaQcBatchId", value.ToString());
										// The subquery returns one joined string per sample, so
										// "B1" matches only a sample whose whole batch list is
										// "B1".
										innerBuilder.GetFilter().AddExpression($"{bthId} IN ({_qaQcBatchIdSQL})");
										continue;
									case "overAllDueDate":
										var odud = innerBuilder.GetFilter().AddParameterValue("overAllDueDate", value.ToString());
										innerBuilder.GetFilter().AddExpression($"{_overAllDueDateSQL} = {odud}");
										continue;
									case "anlDoneTime":
										var anlDoneTime = innerBuilder.GetFilter().AddParameterValue("anlDoneTime", value.ToString());
										innerBuilder.GetFilter().AddExpression($"{_anlDoneTimeSQL} = {anlDoneTime}");
										continue;
									// Due status is filtered through DueStatus in
									// ApplyAdditionalAnalysisFilter instead.
									case "dueStatus":
										continue;
								}
							}
							// The field's display mode decides the filter shape; values of the
							// wrong shape for date or range modes add no filter.
							EnumUtils.TryGetByTitle(filteredField.DisplayMode, out DisplayMode mode);
							switch (mode)
							{
								case DisplayMode.Date:
								case DisplayMode.DueDate:
									var dateRange = value as DateRange;
									if (dateRange == null) continue;
									innerBuilder.GetFilter().AddBetween(field, dateRange.StartDate, dateRange.EndDate);
									continue;
								case DisplayMode.Range:
									var range = value as Range<object>;
									if (range == null) continue;
									innerBuilder.GetFilter().AddBetween(field, range.From, range.To);
									continue;
								// A list becomes IN; a scalar or empty list becomes a single-value
								// IN. A string is not an IEnumerable<object>, so "ABC" gives IN
								// ('ABC').
								case DisplayMode.Lookup:
									var items = value as IEnumerable<object>;
									if (items == null || !items.Any()) items = new string[] {value.ToString()};
									innerBuilder.GetFilter().AddIn(field, items);
									continue;
								// Any other mode uses LIKE with the value's text.
								default:
									innerBuilder.GetFilter().AddLike(field, value.ToString());
									continue;
							}
						}
					}
				}
			}

			foreach (var tableField in fields)
			{
				// The ignore list is checked against both the column name and the web name.
				if (ignore.Contains(tableField.ColumnName) || ignore.Contains(tableField.FieldName)) continue;
				source.GetField(tableField.ColumnName, tableField.FieldName).Select();
			}
		}

		/// <summary>
		/// Only analyses with status 0 on samples in state SAMP_ANALYSIS_PENDING, further limited
		/// by the sample ownership expression for the current user id.
		/// </summary>
		private void ApplyPredefinedFilter()
		{
			innerBuilder.GetFilter().AddEqual(AnalysesSource.GetField(AnalysisMapping.Map[AnalysisField.Astatus].ColumnName), 0);
			innerBuilder.GetFilter().AddEqual(SamplesSource.GetField(SampleMapping.Map[SampleField.CurrentState].ColumnName), "SAMP_ANALYSIS_PENDING");
			var userIdParam = innerBuilder.GetFilter().AddParameterValue("userId", _userId);
			innerBuilder.GetFilter().AddExpression(OwnershipsQGen.GetSmpOwnSql("s", "a", userIdParam));
		}

		/// <summary>
		/// The department filter applies only when a SAMPLE field maps to the department column.
		/// </summary>
		private void ApplyAdditionalFilter(QSource source)
		{
			var fields = _fields.Where(f => f.TableName == "SAMPLE")
								.ToArray();

			if (!string.IsNullOrEmpty(_sampleDepartment))
			{
				FieldModel departmentField = fields.FirstOrDefault(x => x.ColumnName.Equals(SampleMapping.Map[SampleField.Department].ColumnName));
				if (departmentField != null)
				{
					QField field = source.GetField(departmentField.ColumnName, departmentField.FieldName);
					innerBuilder.GetFilter().AddEqual(field, _sampleDepartment.Value);
				}
			}
		}

		/// <summary>
		/// DueStatus compares the overall due date with Now in whole hours: DATEDIFF(hour) on SQL
		/// Server, days times 24 plus hours of the interval on Oracle. With DueHours 4, a date 3
		/// hours ahead matches DueHours; DueWarnHours matches dates from DueHours up to
		/// DueWarnHours ahead. An unlisted status throws.
		/// </summary>
		private void ApplyAdditionalAnalysisFilter(QSource source)
		{
			var fields = _fields.Where(f => f.TableName == "ANALYSIS")
								.ToArray();
			var now = IsOracle ? ":Now" : "@Now";

			if (_additionalFilter?.DueStatus != null)
				switch (_additionalFilter?.DueStatus)
				{
					case DueStatusEnum.Overdue:
						string odSql = $"{_overAllDueDateSQL} <= {now}";
						innerBuilder.GetFilter().AddExpression(odSql);
						break;
					case DueStatusEnum.DueHours:
						string dsql = IsOracle
							? $"(extract(hour from {_overAllDueDateSQL} - {now}) + 24 * extract(day from {_overAllDueDateSQL} - {now})) < {_additionalFilter.DueHours} and {now} < {_overAllDueDateSQL}"
							: $"DATEDIFF(hour, {now}, {_overAllDueDateSQL}) < {_additionalFilter.DueHours} AND {now} < {_overAllDueDateSQL}";
						innerBuilder.GetFilter().AddExpression(dsql);
						break;
					case DueStatusEnum.DueWarnHours:
						var dueHoursParam = innerBuilder.GetFilter().AddParameterValue("dueHoursCount", _additionalFilter.DueHours);
						string vsql = IsOracle
							? $"(extract(hour from {_overAllDueDateSQL} - {now}) + 24 * extract(day from {_overAllDueDateSQL} - {now})) < {_additionalFilter.DueWarnHours} and (extract(hour from {_overAllDueDateSQL} - {now}) + 24 * extract(day from {_overAllDueDateSQL} - {now})) >= {dueHoursParam} and {now} < {_overAllDueDateSQL}"
							: $"DATEDIFF(hour, {now}, {_overAllDueDateSQL}) < {_additionalFilter.DueWarnHours} AND DATEDIFF(hour, {now}, {_overAllDueDateSQL}) >= {dueHoursParam} AND {now} < {_overAllDueDateSQL}";
						innerBuilder.GetFilter().AddExpression(vsql);
						break;
					case DueStatusEnum.MoreDueWarnHours:
						string fsql = IsOracle
							? $"(extract(hour from {_overAllDueDateSQL} - {now}) + 24 * extract(day from {_overAllDueDateSQL} - {now})) >= {_additionalFilter.DueWarnHours}"
							: $"DATEDIFF(hour, {now}, {_overAllDueDateSQL}) >= {_additionalFilter.DueWarnHours}";
						innerBuilder.GetFilter().AddExpression(fsql);
						break;
					case DueStatusEnum.NoValue:
						innerBuilder.GetFilter().AddExpression($"{_overAllDueDateSQL} IS NULL");
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

			// Each of the following filters applies only when its value is set and a requested
			// ANALYSIS field maps to the matching column.
			if (!string.IsNullOrEmpty(_additionalFilter?.AssignedAnalyst))
			{
				FieldModel analyst = fields.FirstOrDefault(x => x.ColumnName.Equals(AnalysisMapping.Map[AnalysisField.AssignAnl].ColumnName));
				if (analyst != null)
				{
					QField field = source.GetField(analyst.ColumnName, analyst.FieldName);
					innerBuilder.GetFilter().AddEqual(field, _additionalFilter.AssignedAnalyst.Value);
				}
			}

			if (_additionalFilter?.Acode != null && _additionalFilter.Acode.Any())
			{
				FieldModel acode = fields.FirstOrDefault(x => x.ColumnName.Equals(AnalysisMapping.Map[AnalysisField.Acode].ColumnName));
				if (acode != null)
				{
					QField field = source.GetField(acode.ColumnName, acode.FieldName);
					innerBuilder.GetFilter().AddIn(field, _additionalFilter.Acode);
				}
			}
			if (!string.IsNullOrEmpty(_additionalFilter?.AnalysisDepartment))
			{
				FieldModel dep = fields.FirstOrDefault(x => x.ColumnName.Equals(AnalysisMapping.Map[AnalysisField.Adept].ColumnName));
				if (dep != null)
				{
					QField field = source.GetField(dep.ColumnName, dep.FieldName);
					innerBuilder.GetFilter().AddEqual(field, _additionalFilter.AnalysisDepartment.Value);
				}
			}

			if (!string.IsNullOrEmpty(_additionalFilter?.AssignedInstrument))
			{
				FieldModel instrument = fields.FirstOrDefault(x => x.ColumnName.Equals(AnalysisMapping.Map[AnalysisField.AssignInst].ColumnName));
				if (instrument != null)
				{
					QField field = source.GetField(instrument.ColumnName, instrument.FieldName);
					innerBuilder.GetFilter().AddEqual(field, _additionalFilter.AssignedInstrument.Value);
				}
			}

			// Each code and sample pair becomes one expression in a nested filter added with
			// QJumper.And; both the code and the sample number must match the same row.
			if (_additionalFilter?.AnalysisFilterBasicModels != null && _additionalFilter.AnalysisFilterBasicModels.Any())
			{
				QFilter innerfilter = innerBuilder.GetFilter().AddFilter(QJumper.And);
				foreach (var item in _additionalFilter.AnalysisFilterBasicModels)
				{
					var acodeParam = innerfilter.AddParameterValue("acode", item.Acode);
					var sampNoParam = innerfilter.AddParameterValue("asampno", item.SampNo);
					innerfilter.AddExpression(
						$"a.{AnalysisMapping.Map[AnalysisField.Acode].ColumnName}={acodeParam} AND a.{AnalysisMapping.Map[AnalysisField.Sampno].ColumnName}={sampNoParam}"
					);
				}
			}
		}
		
		/// <summary>
		/// Default order is due status ascending, then sample due date descending, then analysis
		/// code ascending.
		/// </summary>
		private void SetDefaultSort()
		{
			if (!HasSort())
			{
				InnerSource.GetField("dueStatus").Sort(SortOrder.Asc.GetTitle());
				InnerSource.GetField(SampleMapping.Map[SampleField.DueDate].QueryAlias).Sort(SortOrder.Desc.GetTitle());
				InnerSource.GetField(AnalysisMapping.Map[AnalysisField.Acode].QueryAlias).Sort(SortOrder.Asc.GetTitle());
			}
		}
	}
}
