/*
 * Declares create, read, update and delete of custom views, plus reading and updating a
 * last-search view for each custom view type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ICustomViewLogic
    {
        Task<IEnumerable<CustomViewModel>> GetAsync(CustomViewType customViewType);
        Task<CustomViewModel> GetByIdAsync(int id);
        Task<CustomViewModel> CreateAsync(CustomViewModel model);
        Task<CustomViewModel> UpdateAsync(CustomViewModel model);
        Task DeleteAsync(int id);
        /// <summary>
        /// Looked up by view type rather than by id; UpdateLastSearchAsync is the matching write.
        /// </summary>
        Task<CustomViewModel> GetLastSearchAsync(CustomViewType customViewType);
        Task UpdateLastSearchAsync(CustomViewModel model);
    }
}
