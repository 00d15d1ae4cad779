/*
 * Declares per-page field settings keyed by page name: reading a user's fields, updating them, and
 * listing column options.
 */
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IPageSettingLogic
	{
		/// <summary>
		/// userId is nullable here but required on update.
		/// </summary>
		Task<IEnumerable<UserPageFieldModel>> GetAsync(int? userId, string pageName);
		Task UpdateAsync(int userId, string pageName, IEnumerable<UserPageFieldModel> userPageFieldModels);
		Task<IEnumerable<FieldModel>> GetColumnOptionsAsync(string pageName);
    }
}
