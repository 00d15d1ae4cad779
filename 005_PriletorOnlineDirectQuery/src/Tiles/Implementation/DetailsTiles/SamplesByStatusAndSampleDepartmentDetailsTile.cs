/*
 * Lists samples whose state is in @Statuses, filtered on the department stored on the SAMPLE row
 * itself rather than on a department link table. Like the other status tiles, it keeps only owned
 * samples that are not retired or were completed after @retainDate. The constructor computes
 * RetainDate and fills the <departmentFilter> placeholder in one of three ways, depending on
 * Department and SkipDepartmentFilter.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles.DetailsTileModels;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class SamplesByStatusAndSampleDepartmentDetailsTile :
        BaseDetailsTile<SamplesByStateAndSampleDepartmentDetailsInputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;

        /// <summary>
        /// Rewritten by PrepareSql in the constructor; the placeholder must be replaced before
        /// InnerSql is read, or the literal text would reach the database.
        /// </summary>
        private string innerSql = $@"
SELECT
    s.SAMPNO
FROM
    SAMPLE s
WHERE
    (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    )
  <departmentFilter>
  AND s.CURRENT_STATE IN @Statuses
  AND (s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE') OR s.COMPLETEDATE > @retainDate)
";
        protected override string InnerSql => innerSql;

        /// <summary>
        /// The ownership condition is already part of the inner SQL.
        /// </summary>
        protected override bool IsDatamartBased => true;
        protected override bool SkipOwnerships => true;

        public SamplesByStatusAndSampleDepartmentDetailsTile(IApplicationContext applicationContext,
            IConnectionFactory connectionFactory, PageRequest<SampleFilter> request,
            ISystemManagerQueries systemManagerQueries, IEnumerable<FieldModel> fields = null) :
            base(applicationContext, connectionFactory, request, fields)
        {
            _systemManagerQueries = systemManagerQueries;
            PrepareSql(ParamObject);
        }

        private void PrepareSql(SamplesByStateAndSampleDepartmentDetailsInputModel param)
        {
            // With RetainWindow set to 12 the cutoff is 12 hours before now (UTC); when the option
            // or its value is null, 24 hours is used.
            param.RetainDate = DateTime.UtcNow
                .AddHours(-(_systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())
                                ?.SYSMGRLVAL ?? 24));

            // With no department given, SkipDepartmentFilter removes the filter entirely;
            // otherwise NULLIF treats an empty DEPARTMENT the same as NULL, so only samples
            // without a department match.
            if (string.IsNullOrEmpty(param.Department))
            {
                if (param.SkipDepartmentFilter)
                {
                    innerSql = innerSql.Replace("<departmentFilter>", "");
                }
                else
                {
                    innerSql = innerSql.Replace("<departmentFilter>", "AND NULLIF(s.DEPARTMENT,'') IS NULL");
                }
            }
            else
            {
                // Case-insensitive, trailing-space-insensitive match on the sample's own
                // DEPARTMENT column.
                innerSql = innerSql.Replace("<departmentFilter>",
                    "AND UPPER(RTRIM(s.DEPARTMENT)) = UPPER(RTRIM(@Department))");
            }
        }
    }
}
