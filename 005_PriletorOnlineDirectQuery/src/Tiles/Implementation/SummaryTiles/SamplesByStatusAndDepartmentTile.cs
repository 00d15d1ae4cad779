/*
 * Counts samples per current state for one department, where the department comes from the
 * sample's link in CIM_AggrSampleADept and not from the sample row. Only samples the user owns are
 * counted, and samples in a retired state are dropped unless they were completed after a cutoff.
 * ExecuteQuery sets that cutoff before it hands the query to the base tile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesByStatusAndDepartmentTile : BaseTile<SamplesByStateAndDepartmentInputModel, SamplesByStateAndDepartmentOutputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;
        public SamplesByStatusAndDepartmentTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory, ISystemManagerQueries systemManagerQueries) : base(applicationContext, connectionFactory)
        {
            _systemManagerQueries = systemManagerQueries;
        }

        protected override string Sql =>
            $@"
SELECT
    T.Status,
    COUNT(*) AS CountResult
FROM (
    SELECT
        s.CURRENT_STATE AS Status,
        s.SAMPNO
    FROM
        SAMPLE s
        LEFT JOIN CIM_AggrSampleADept asad ON s.Sampno = asad.Sampno
        LEFT JOIN CIM_Departments dep ON asad.DepartmentId = dep.Id
    WHERE
        (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
        )
        AND UPPER(RTRIM(dep.Department)) = UPPER(RTRIM(@Department))
        AND (s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE') OR s.COMPLETEDATE > @retainDate)
    ) T    
GROUP BY T.Status
";

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesByStateAndDepartmentInputModel param)
        {
            // With no input or a blank department there is nothing to match, so an empty result is
            // returned without touching the database.
            if (param == null || string.IsNullOrWhiteSpace(param.Department))
                return new string[0];

            // The retain window is read in hours and falls back to 24 when the lookup yields null;
            // for example, 48 puts the cutoff two days before the current UTC time, which the
            // query reads as @retainDate.
            int retainDateOption = _systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())?.SYSMGRLVAL ?? 24;
            param.RetainDate = DateTime.UtcNow.AddHours(-retainDateOption);
            return base.ExecuteQuery(connection, param);
        }
    }
}
