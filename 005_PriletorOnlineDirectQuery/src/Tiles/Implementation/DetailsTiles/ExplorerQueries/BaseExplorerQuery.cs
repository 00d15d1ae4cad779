/*
 * Specializes the generic query builder for explorer filters. The constructor passes the Dapper
 * parameter bag and database flag to the base and also keeps them. Every filter created later is
 * then built on that same bag and flag and joined with AND.
 */
using Dapper;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    public class BaseExplorerQuery : QBuilderGeneric<BaseExplorerFilter>
    {
        private readonly DynamicParameters dynamicParameters;
        private readonly bool isOracle;

        public BaseExplorerQuery(
            DynamicParameters dynamicParameters,
            bool isOracle) : base(dynamicParameters, isOracle)
        {
            this.dynamicParameters = dynamicParameters;
            this.isOracle = isOracle;
        }

        protected override BaseExplorerFilter CreateTypedFilter()
        {
            return new BaseExplorerFilter(dynamicParameters, isOracle, QJumper.And);
        }
    }
}
