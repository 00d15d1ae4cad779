/*
 * Declares view template data access: async reads of templates, pages, page fields and paged
 * sample owners. Its Generate methods build script text with a caller's QBulk and return a string
 * or a sequence of strings rather than a Task, so the caller receives the script text directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IViewTemplateQueries
    {
        Task<IEnumerable<ViewTemplateHeaderModel>> GetAsync();
        Task<IEnumerable<PageModel>> GetPagesAsync();
        Task<IEnumerable<PageFieldWithFieldNameModel>> GetAvailablePageFieldsAsync(IEnumerable<int> pageIds);
        /// <summary>
        /// skip and take page the owners. sortField is nullable, while sortOrder must always be
        /// given.
        /// </summary>
        Task<PageResponse<DepartmentNameModel>> GetSampleOwners(int skip, int take, DepartmentNameFilter filter,
      DepartmentFields? sortField, SortOrder sortOrder);
        Task<bool> ReadLoginDept();
        string GenerateUpdateViewTemplateScript(QBulk qBulk, MobileViewModel model);
        string GenerateUpdateDefaultPickListScript(QBulk qBulk, int id);
        IEnumerable<string> GenerateCleanViewTemplateScript(QBulk qBulk, int id);
        IEnumerable<string> GenerateDeleteViewTemplateScript(QBulk qBulk, int id);
        IEnumerable<string> GenerateUpdateNestedObjectsScript(QBulk qBulk, MobileViewModel model);
    }
}
