/*
 * Declares tile lookup by type string, returning either a plain ITile or an IDetailsTile that also
 * receives a sample filter page request and a field list.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Tiles
{
    public interface ITileFactory
    {
        ITile GetTile(string type);

        IDetailsTile GetDetailsTile(string type, PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields);
    }
}
