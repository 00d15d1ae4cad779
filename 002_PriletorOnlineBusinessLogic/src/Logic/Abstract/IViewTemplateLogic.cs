/*
 * Declares view template operations: listing headers, reading by id, creating from a name,
 * copying, updating and deleting, plus paged lookups of owners, analysis codes, departments and
 * groups. Get by id, create, copy and update all yield a MobileViewModel, while the list calls
 * return header or template models.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.ViewTemplateModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IViewTemplateLogic
    {
        Task<IEnumerable<ViewTemplateHeaderModel>> GetAsync();

        Task<MobileViewModel> GetByIdAsync(int id);

        /// <summary>
        /// modified is a nullable DateTime with no default, so callers must pass a value or null
        /// explicitly.
        /// </summary>
        Task<IEnumerable<ViewTemplateModel>> GetAccessibleAsync(DateTime? modified);

        Task<MobileViewModel> CreateAsync(string name);

        Task<MobileViewModel> CopyAsync(int id, string name);

        /// <summary>
        /// Takes a separate MobileViewUpdateModel as input but returns the full MobileViewModel.
        /// </summary>
        Task<MobileViewModel> UpdateAsync(MobileViewUpdateModel model);

        Task DeleteAsync(int id);

        Task<ViewTemplateFieldSettingsListsModel> GetFieldSettingsAsync();

        /// <summary>
        /// Each paged lookup wraps a filter type and a sort field type in PageRequest and returns a
        /// PageResponse.
        /// </summary>
        Task<PageResponse<DepartmentNameModel>> GetSampleOwners(PageRequest<DepartmentNameFilter, DepartmentFields> request);

        Task<PageResponse<AnalysisCodeModel>> GetAnalysesCodesPageAsync(PageRequest<AnalysisCodeTypeFilter, AnalysisCodeTypeFields> request);

        Task<PageResponse<DepartmentNameModel>> GetAnalysesDepartmentsPageAsync(PageRequest<DepartmentNameFilter, DepartmentFields> request);

        Task<PageResponse<GroupModel>> GetUserGroupsPageAsync(PageRequest<GroupModelFilter, GroupFields> request);
    }
}
