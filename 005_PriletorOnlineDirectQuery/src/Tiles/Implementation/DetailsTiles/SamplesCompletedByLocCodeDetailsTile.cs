/*
 * Lists samples at one location that entered a retired SAMPLE state between @ChangedOnFrom and
 * @ChangedOnTo, according to CIM_SAMPLELOG. A sample with several such log entries appears once
 * because of the DISTINCT subquery. Rows are kept only if the sample has no completion date or was
 * completed after @retainDate and passes the ownership condition. The date range values are not
 * set in this class; the constructor fills only RetainDate.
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
    public class SamplesCompletedByLocCodeDetailsTile : BaseDetailsTile<SamplesCompletedByLocCodeDetailsInputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;

        private readonly string innerSql = $@"
SELECT
    s.SAMPNO
FROM
    (SELECT DISTINCT
        SampleId
    FROM
        CIM_SAMPLELOG
    WHERE
        CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
        AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
    ) cs
    LEFT JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
    UPPER(s.LOCCODE) = UPPER(@LocationCode)
    AND (s.COMPLETEDATE IS NULL OR s.COMPLETEDATE > @retainDate)
    AND (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    )
";
        protected override string InnerSql => innerSql;

        /// <summary>
        /// IsDatamartBased keeps the base default here; only the builder's ownership step is
        /// skipped.
        /// </summary>
        protected override bool SkipOwnerships => true;

        public SamplesCompletedByLocCodeDetailsTile(IApplicationContext applicationContext,
            IConnectionFactory connectionFactory, PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields,
            ISystemManagerQueries systemManagerQueries) :
            base(applicationContext, connectionFactory, request, fields)
        {
            _systemManagerQueries = systemManagerQueries;
            PrepareSql(ParamObject);
        }

        private void PrepareSql(SamplesCompletedByLocCodeDetailsInputModel param)
        {
            // Same retain cutoff as the status tiles: now (UTC) minus RetainWindow hours, or minus
            // 24 hours by default.
            param.RetainDate = DateTime.UtcNow
                .AddHours(-(_systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())
                        ?.SYSMGRLVAL ?? 24));
        }
    }
}
