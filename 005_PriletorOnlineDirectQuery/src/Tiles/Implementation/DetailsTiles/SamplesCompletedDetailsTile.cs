/*
 * Lists samples that entered a retired SAMPLE state between @ChangedOnFrom and @ChangedOnTo,
 * according to CIM_SAMPLELOG, with no location filter. The inner SQL also returns display columns
 * under aliases such as SampleId, LogBatch and Status, and it keeps SAMPNO as the key column.
 * Samples must pass the ownership condition and have either no completion date or one after
 * @retainDate.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Priletor.Online.DirectQuery.Filters;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class SamplesCompletedDetailsTile : BaseDetailsTile<SamplesCompletedDetailsInputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;

        /// <summary>
        /// Because SAMPLE is left-joined to the log, a log entry without a SAMPLE row yields null s
        /// columns; the CASE expressions then return 'N/A' for LoginUser and SampleCollector.
        /// </summary>
        private readonly string innerSql = $@"
SELECT
    s.SAMPNO AS SampleId,
    s.LOGBATCH AS LogBatch,
    s.LOCCODE AS LocationCode,
    s.COLDATE AS Collected,
    s.SUBDATE AS Submitted,
    s.MODDATE AS Modified,
    CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.LOGUSER END AS LoginUser,
    CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.SAMPCOL END AS SampleCollector,
    s.CURRENT_STATE AS Status, s.SAMPNO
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
({OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)})
    AND (s.COMPLETEDATE IS NULL OR s.COMPLETEDATE > @retainDate)
";
        protected override string InnerSql => innerSql;

        /// <summary>
        /// The ownership condition is in the inner SQL; IsDatamartBased keeps the base default.
        /// </summary>
        protected override bool SkipOwnerships => true;

        public SamplesCompletedDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields, ISystemManagerQueries systemManagerQueries) :
            base(applicationContext, connectionFactory, request, fields)
        {
            _systemManagerQueries = systemManagerQueries;
            PrepareSql(ParamObject);
        }

        private void PrepareSql(SamplesCompletedDetailsInputModel param)
        {
            // With RetainWindow set to 72 the cutoff is three days before now (UTC); when the
            // option or its value is null, 24 hours is used.
            param.RetainDate = DateTime.UtcNow
                .AddHours(-(_systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())
                        ?.SYSMGRLVAL ?? 24));
        }
    }
}
