/*
 * Declares permission updates, reads of a user's permission values (unfiltered, by one UI name, by
 * several, or by item type) and an access check.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IPermissionLogic
	{
		Task Update(PermissionModel model);
		Task<IEnumerable<PermissionValueModel>> GetValuesAsync(int userId);
		Task<IEnumerable<PermissionValueModel>> GetValuesAsync(string uiName, int userId);
		Task<IEnumerable<PermissionValueModel>> GetValuesAsync(IEnumerable<string> uiNames, int userId);
		Task<IEnumerable<PermissionValueModel>> GetValuesAsync(UserInterfaceItemType type, int userId);
		/// <summary>
		/// Answers with a single bool for a set of UI items checked against a minimum AccessType.
		/// </summary>
		Task<bool> CheckPermissionsAsync(IEnumerable<string> uiItems, int userId, AccessType minAccess);
	}
}
