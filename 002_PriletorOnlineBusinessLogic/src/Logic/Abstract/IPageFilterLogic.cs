/*
 * Declares per-page filter handling keyed by page name: reading all filters or the user filters,
 * updating them, and resetting them.
 */
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IPageFilterLogic
	{
		Task<PageFilterModel> GetAllFiltersAsync(string pageName);
		Task<PageFilterModel> GetUserFiltersAsync(string pageName);
		Task UpdateUserFiltersAsync(string pageName, PageFilterModel model);
		Task<PageFilterModel> ResetUserFiltersAsync(string pageName);
	}
}
