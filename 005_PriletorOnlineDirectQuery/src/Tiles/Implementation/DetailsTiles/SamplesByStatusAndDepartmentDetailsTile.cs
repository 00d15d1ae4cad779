/*
 * Lists samples whose state is in @Statuses and that belong to one department, or to none. The
 * inner SQL left-joins samples to their department links, keeps rows that pass the ownership
 * condition and are either not in a retired SAMPLE state or completed after @retainDate, then
 * filters the distinct rows on status. The constructor sets RetainDate and replaces the
 * <departmentFilter> placeholder once, before any query is built.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class SamplesByStatusAndDepartmentDetailsTile : BaseDetailsTile<SamplesByStateAndDepartmentDetailsInputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;

        /// <summary>
        /// Not readonly because PrepareSql rewrites the placeholder; each instance has its own
        /// copy, so one tile's department choice does not leak into another.
        /// </summary>
        private string innerSql = $@"
SELECT
    T.*
FROM
    (SELECT DISTINCT
        s.SAMPNO,
        s.CURRENT_STATE AS Status
    FROM
        SAMPLE s
        LEFT JOIN CIM_AggrSampleADept asad ON s.SAMPNO = asad.Sampno
        LEFT JOIN CIM_Departments dep ON asad.DepartmentId = dep.Id
    WHERE
        (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
        )
        AND (s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE') OR s.COMPLETEDATE > @retainDate)
        <departmentFilter>
        
    ) T
WHERE
    T.Status IN @Statuses
";
        protected override string InnerSql => innerSql;

        /// <summary>
        /// Both flags go to DatamartUserFields; the inner SQL already carries the ownership
        /// condition.
        /// </summary>
        protected override bool IsDatamartBased => true;
        protected override bool SkipOwnerships => true;

        public SamplesByStatusAndDepartmentDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields, ISystemManagerQueries systemManagerQueries) :
            base(applicationContext, connectionFactory, request, fields)
        {
            _systemManagerQueries = systemManagerQueries;
            PrepareSql(ParamObject);
        }

        private void PrepareSql(SamplesByStateAndDepartmentDetailsInputModel param)
        {
            // RetainDate is now (UTC) minus the RetainWindow option in hours, or minus 24 hours
            // when the option or its value is null; a value of 48 gives a cutoff two days back.
            param.RetainDate = DateTime.UtcNow
                .AddHours(-(_systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())
                        ?.SYSMGRLVAL ?? 24));
            
            // An empty or null department keeps only samples with no matching department row
            // through the LEFT JOIN; otherwise the match ignores letter case and trailing spaces.
            if (string.IsNullOrEmpty(param.Department))
            {
                innerSql = innerSql.Replace("<departmentFilter>", "AND dep.Department IS NULL");
            }
            else
            {
                innerSql = innerSql.Replace("<departmentFilter>",
                    "AND UPPER(RTRIM(dep.Department)) = UPPER(RTRIM(@Department))");
            }
        }
    }
}
