/*
 * Default details tile whose inner query selects the SAMPNO of every SAMPLE row that meets the
 * OwnershipsQGen ownership condition for the @UserId parameter; the base class passes this query
 * to the datamart builder.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.PageModels;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class DefaultDetailsTile : BaseDetailsTile<DefaultDetailsInputModel>
    {
        private readonly string innerSql = $@"
SELECT
    s.SAMPNO
FROM
    SAMPLE s
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
";
        protected override string InnerSql => innerSql;

        public DefaultDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields) :
            base(applicationContext, connectionFactory, request, fields)
        {
        }
    }
}
