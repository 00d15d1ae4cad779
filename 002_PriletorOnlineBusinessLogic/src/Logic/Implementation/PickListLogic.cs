/*
 * Exposes pick-list reads as a thin layer over IPickListQueries. The paged methods unpack a
 * PageRequest into skip, take, filter, sort field and sort order and return the query's
 * PageResponse unchanged. The sync method forwards a modification date, and the method-reference
 * call merges two query results into one model.
 */
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class PickListLogic : IPickListLogic
    {
        private readonly IPickListQueries _pickListQueries;

        public PickListLogic(IPickListQueries pickListQueries)
        {
            _pickListQueries = pickListQueries;
        }

        public async Task<PageResponse<PickListModel>> GetAllPageAsync(PageRequest<PickListFilter, PickListFields> request)
        {
            // Skip and Take from the request become the offset and page size; the filter and sort
            // settings follow in that order.
            return await _pickListQueries.GetAllPageAsync(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);
        }

        public async Task<PageResponse<PickListItemModel>> GetStandardPageAsync(PageRequest<PickListItemFilter, PickListItemField> request)
        {
            return await _pickListQueries.GetStandardPageAsync(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);
        }

        public async Task<PageResponse<PickListItemModel>> GetSpecifiedPageAsync(string name, PageRequest<PickListItemFilter, PickListItemField> request)
        {
            // Same unpacking as the standard page, with the pick-list name passed ahead of the
            // paging values.
            return await _pickListQueries.GetSpecifiedPageAsync(name, request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);
        }

        public async Task<PageResponse<PickListItemModel>> GetPageAsync(string sampNo, string aCode,
            PageRequest<PickListItemFilter, PickListItemField> request)
        {
            // sampNo and aCode go ahead of the paging values.
            return await _pickListQueries.GetPageAsync(sampNo, aCode, request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);
        }

        public async Task<System.Collections.Generic.IEnumerable<PickListSyncModel>> GetPickListSyncInfoAsync(System.DateTime? modDate)
        {
            // A null modDate is forwarded as is.
            return await _pickListQueries.GetPickListSyncInfoAsync(modDate);
        }

        public async Task<MethodReferencePicklistsModel> GetMethodReferencePicklist()
        {
            // The narrative and non-narrative lists are fetched one after the other, true first,
            // then false.
            var narrativePiclkist = await _pickListQueries.GetPicklistsForMethodReference(true);

            var nonNarrativePiclkist = await _pickListQueries.GetPicklistsForMethodReference(false);
            
            // Null and empty names are filtered out; Where is deferred, so the filter runs each
            // time a consumer enumerates Narrative or NonNarrative.
            return new MethodReferencePicklistsModel
            {
                Narrative = narrativePiclkist.Where(x => !string.IsNullOrEmpty(x)),
                NonNarrative = nonNarrativePiclkist.Where(x => !string.IsNullOrEmpty(x))
            };
        }
    }
}
