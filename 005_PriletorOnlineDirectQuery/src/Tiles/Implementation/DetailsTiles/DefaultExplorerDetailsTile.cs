/*
 * Explorer variant of the default details tile. It turns TilesConditionsExist off, so both the
 * list and grouping builders get null inner SQL and no subclass sample query narrows the result.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class DefaultExplorerDetailsTile : BaseDetailsTile<DefaultDetailsInputModel>
    {
        public DefaultExplorerDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields = null) :
            base(applicationContext, connectionFactory, request, fields)
        {
            
        }

        /// <summary>
        /// Also affects GetGroupingDatamartSql, which reads the same flag.
        /// </summary>
        protected override bool TilesConditionsExist => false;
    }
}
