/*
 * Lists inventory records whose shelf life falls within a requested range and that still have
 * stock, soonest first, by giving the tile base its query text.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation
{
    public class ExpireLotsTile : BaseTile<ExpireLotsInputModel, ExpireLotsOutputModel>
    {
        public ExpireLotsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) : base(applicationContext, connectionFactory) { }

        /// <summary>
        /// Both bounds are inclusive, so equal ShelfLifeFrom and ShelfLifeTo match that one value;
        /// rows with AvailableAmount zero or below are dropped.
        /// </summary>
        protected override string Sql => @"select * from CIM_Inventories where ShelfLife >= @ShelfLifeFrom and ShelfLife <= @ShelfLifeTo and AvailableAmount > 0 order by ShelfLife";
    }
}
