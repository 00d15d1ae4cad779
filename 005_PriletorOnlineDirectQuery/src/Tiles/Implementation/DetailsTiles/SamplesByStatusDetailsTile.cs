/*
 * Lists owned samples whose state is in @Statuses, leaving out those in a retired SAMPLE state
 * unless they were completed after @retainDate. The constructor fills RetainDate from the
 * RetainWindow option.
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
    public class SamplesByStatusDetailsTile : BaseDetailsTile<SamplesByStateDetailsInputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;

        public SamplesByStatusDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields, ISystemManagerQueries systemManagerQueries) :
            base(applicationContext, connectionFactory, request, fields)
        {
            _systemManagerQueries = systemManagerQueries;
            PrepareSql(ParamObject);
        }
        

        /// <summary>
        /// Expression-bodied, so the interpolated string, including the OwnershipsQGen call, is
        /// rebuilt each time the base class reads InnerSql.
        /// </summary>
        protected override string InnerSql => $@"
SELECT
    s.SAMPNO
FROM
    SAMPLE s
WHERE
    s.CURRENT_STATE IN @Statuses
    AND (s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE') OR s.COMPLETEDATE > @retainDate)
    AND (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    )
";
        /// <summary>
        /// The ownership condition is already included in the inner SQL, so the builder is told to
        /// skip its own.
        /// </summary>
        protected override bool IsDatamartBased => true;
        protected override bool SkipOwnerships => true;

        private void PrepareSql(SamplesByStateDetailsInputModel param)
        {
            // Cutoff is now (UTC) minus RetainWindow hours, with 24 hours as the fallback when the
            // option or its value is null.
            param.RetainDate = DateTime.UtcNow
                .AddHours(-(_systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())
                        ?.SYSMGRLVAL ?? 24));
        }
    }
}
