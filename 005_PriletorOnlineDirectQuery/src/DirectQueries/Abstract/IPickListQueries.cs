using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for pick lists and their items. Paged reads return PageResponse built from skip,
    /// take, filter and an optional sort field.
    /// </summary>
    public interface IPickListQueries
    {
        /// <summary>
        /// Gets the complete list of DICTIONARY records in a page representation. The method requires that the list should be searched, sorted, filtered and paged. 
        /// </summary>
        /// <param name="skip">Records to skip</param>
        /// <param name="take">Records to take</param>
        /// <param name="filter">Filter model</param>
        /// <param name="sortField">Sort field</param>
        /// <param name="sortOrder">Sort order</param>
        /// <returns>Page</returns>
        Task<PageResponse<PickListModel>> GetAllPageAsync(int skip, int take, PickListFilter filter, PickListFields? sortField, SortOrder sortOrder);

        /// <summary>
        /// Get standard pick list items.
        /// </summary>
        /// <param name="skip">Records to skip.</param>
        /// <param name="take">Records to take.</param>
        /// <param name="filter">Filter model.</param>
        /// <param name="sortField">Sort filed.</param>
        /// <param name="sortOrder">Sort order</param>
        /// <returns>The records of concrete pick list items.</returns>
        Task<PageResponse<PickListItemModel>> GetStandardPageAsync(int skip, int take, PickListItemFilter filter,
            PickListItemField? sortField, SortOrder sortOrder);

        /// <summary>
        /// Get pick list items by name.
        /// </summary>
        /// <param name="name">Name of pick list.</param>
        /// <param name="skip">Records to skip.</param>
        /// <param name="take">Records to take.</param>
        /// <param name="filter">Filter model.</param>
        /// <param name="sortField">Sort filed.</param>
        /// <param name="sortOrder">Sort order.</param>
        /// <returns>The records of concrete pick list items.</returns>
        Task<PageResponse<PickListItemModel>> GetSpecifiedPageAsync(string name, int skip, int take, PickListItemFilter filter,
            PickListItemField? sortField, SortOrder sortOrder);

        /// <summary>
        /// Get pick list items by sample no and analysis codes.
        /// </summary>
        /// <param name="sampNo">The sample number.</param>
        /// <param name="aCode">The analysis code.</param>
        /// <param name="skip">Records to skip.</param>
        /// <param name="take">Records to take.</param>
        /// <param name="filter">Filter model.</param>
        /// <param name="sortField">Sort filed.</param>
        /// <param name="sortOrder">Sort order.</param>
        /// <returns>The records of concrete pick list items.</returns>
        Task<PageResponse<PickListItemModel>> GetPageAsync(string sampNo, string aCode, int skip, int take, PickListItemFilter filter, 
            PickListItemField? sortField, SortOrder sortOrder);

        /// <summary>
        /// Get all specified pick lists.
        /// </summary>
        /// <param name="pickListName">The pick list name.</param>
        /// <returns>List of pick lists.</returns>
        Task<IEnumerable<string>> GetSpecifiedPickListAsync(string pickListName);

        /// <summary>
        /// Overload that takes several pick list names and returns a model per specified pick list.
        /// The single-name overload returns only strings.
        /// </summary>
        Task<IEnumerable<SpecifiedPickListModel>> GetSpecifiedPickListAsync(IEnumerable<string> plNames);

        /// <summary>
        /// Get pick lists by modified date.
        /// </summary>
        /// <param name="modDate">The start modified date.</param>
        /// <returns>List of pick lists.</returns>
        Task<IEnumerable<PickListSyncModel>> GetPickListSyncInfoAsync(System.DateTime? modDate);

        /// <summary>
        /// Gets pick lists from analysis columns of table and pick list items
        /// </summary>
        /// <param name="analysesCodes">List of analysis code column values to filter pick lists</param>
        /// <param name="field">The field in which to search for pick lists</param>
        /// <returns>List of tuples containing PickList name and PickListItems</returns>
        Task<Dictionary<string, IEnumerable<PickListItemModel>>> GetPicklistsForAnalyses(
            IEnumerable<string> analysesCodes, PickListField field);

        /// <summary>
        /// Gets pick lists for locations.
        /// </summary>
        /// <param name="locationCodes">Location codes.</param>
        /// <returns>List of pick lists.</returns>
        Task<Dictionary<string, IEnumerable<PickListItemModel>>> GetPicklistsForLocations(IEnumerable<string> locationCodes);

        /// <summary>
        /// Gets pick list names for the method refernece
        /// </summary>
        /// <param name="forNarrative">The flag to set additional restriction</param>
        /// <returns>The list of pick list's names</returns>
        Task<IEnumerable<string>> GetPicklistsForMethodReference(bool forNarrative = false);

        /// <summary>
        /// Gets pick list items for log batch by name and item
        /// </summary>
        /// <param name="plName">Pick list name</param>
        /// <param name="plItem">Pick list item</param>
        /// <returns>List of pick lists</returns>
        Task<IEnumerable<PickListBatchModel>> GetLogBatchPickLists(string plName, string plItem);

        /// <summary>
        /// Returns pick list names only, without items.
        /// </summary>
        Task<IEnumerable<string>> GetAllPickListsNames();
    }
}
