using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Query contract for saved custom views. Reads and deletes are scoped by userId together with
    /// the view id.
    /// </summary>
    public interface ICustomViewQueries
    {
        /// <summary>
        /// Returns the views of one user for one page type.
        /// </summary>
        Task<IEnumerable<CustomViewModel>> GetAsync(int userId, CustomViewType customViewType);

        /// <summary>
        /// The userId is passed alongside the view id, so a lookup is tied to the requesting user.
        /// </summary>
        Task<CustomViewModel> GetByIdAsync(int userId, int id);

        /// <summary>
        /// Returns the new view's int identifier.
        /// </summary>
        Task<int> CreateAsync(CustomViewModel model);

        /// <summary>
        /// Update and create take the same model type; the model carries its own id and user.
        /// </summary>
        Task UpdateAsync(CustomViewModel model);

        /// <summary>
        /// The userId is passed alongside the view id, so the delete is tied to that user.
        /// </summary>
        Task DeleteAsync(int userId, int id);

        /// <summary>
        /// Gets last searched view data
        /// </summary>
        /// <param name="userId">Current User ID</param>
        /// <param name="customViewType">Type of page</param>
        /// <returns>Last search view</returns>
        Task<CustomViewModel> GetLastSearchAsync(int userId, CustomViewType customViewType);

        /// <summary>
        /// Updates last searched view
        /// </summary>
        /// <param name="model">Updated last search view</param>
        /// <returns>Task</returns>
        Task UpdateLastSearchAsync(CustomViewModel model);

        /// <summary>
        /// Gets User's row identifier in USER_OBJ
        /// </summary>
        /// <param name="userId">Current User's Id.</param>
        /// <returns>Unique identifier</returns>
        Task<int?> CheckUserHasDefaultCustomViews(int userId);

        /// <summary>
        /// Updates User's row identifier in USER_OBJ
        /// </summary>
        /// <param name="userId">Current User's Id.</param>
        /// <param name="isCreate">User's Custom View is created or deleted</param>
        /// <returns>Task</returns>
        Task UpdateUserHasDefaultCustomViews(int userId, bool isCreate);
    }
}
