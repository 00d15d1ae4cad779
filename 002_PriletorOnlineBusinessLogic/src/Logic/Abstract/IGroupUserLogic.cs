/*
 * Declares one asynchronous lookup of group users by group name.
 */
using Priletor.Online.Models;
using Priletor.Online.SIMC.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IGroupUserLogic
	{
		Task<GroupUserModel> GetByGroupNameAsync(string name);
	}
}
