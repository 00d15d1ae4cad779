/*
 * Declares paged pick-list queries, each taking a page request typed by a filter and a field enum.
 * The queries return all lists, standard items, the items of a named list, and the items for a
 * sampNo and aCode. It also declares pick-list sync info since an optional modification date, and
 * a method-reference pick-list read.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.Enums;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IPickListLogic
    {
        Task<PageResponse<PickListModel>> GetAllPageAsync(PageRequest<PickListFilter, PickListFields> request);

        Task<PageResponse<PickListItemModel>> GetStandardPageAsync(PageRequest<PickListItemFilter, PickListItemField> request);

        Task<PageResponse<PickListItemModel>> GetSpecifiedPageAsync(string name,
            PageRequest<PickListItemFilter, PickListItemField> request);

        Task<PageResponse<PickListItemModel>> GetPageAsync(string sampNo, string aCode,
            PageRequest<PickListItemFilter, PickListItemField> request);
        Task<IEnumerable<PickListSyncModel>> GetPickListSyncInfoAsync(System.DateTime? modDate);
        Task<MethodReferencePicklistsModel> GetMethodReferencePicklist();
    }
}
