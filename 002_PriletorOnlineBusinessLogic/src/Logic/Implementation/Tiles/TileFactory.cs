/*
 * Produces tiles by calling two delegates supplied at construction. One builds plain tiles from a
 * type name. The other builds detail tiles and also takes a sample page request and optional
 * fields. This class does no lookup or caching, so whatever the delegates return or throw reaches
 * the caller unchanged.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Tiles;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.Models.PageModels;
using System;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Tiles
{
    public class TileFactory : ITileFactory
    {
        private Func<string, ITile> _factoryMethod { get; set; }
        private Func<string, PageRequest<SampleFilter>, IEnumerable<FieldModel>, IDetailsTile> _detailsFactoryMethod { get; set; }

        public TileFactory(Func<string, ITile> factoryMethod, Func<string, PageRequest<SampleFilter>, IEnumerable<FieldModel>, IDetailsTile> detailsFactoryMethod)
        {
            _factoryMethod = factoryMethod;
            _detailsFactoryMethod = detailsFactoryMethod;
        }

        public ITile GetTile(string typeName)
        {
            return _factoryMethod(typeName);
        }

        /// <summary>
        /// fields defaults to null and is passed to the delegate as it is.
        /// </summary>
        public IDetailsTile GetDetailsTile(string typeName, PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields = null)
        {
            return _detailsFactoryMethod(typeName, request, fields);
        }
    }
}
