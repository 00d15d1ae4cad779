/*
 * Declares role listing in a chosen sort order, lookup by id, update, status toggling, creation
 * and deletion.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Priletor.Online.SIMC.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IRoleLogic
	{
		Task<IEnumerable<RoleModel>> GetAllAsync(SortOrder sortOrder);
		Task<RoleModel> GetByIdAsync(int id);
		Task Update(RoleModel model);
		/// <summary>
		/// Takes just an id and an isActive flag.
		/// </summary>
		Task UpdateStatus(int id, bool isActive);
		Task<RoleModel> Create(RoleModel model);
		Task Delete(int id);
	}
}
