/*
 * Declares privilege listing and switching, each in a current-user form and in a form that takes
 * an explicit user id.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IPrivilegeLogic
	{
		Task<IEnumerable<PrivilegeModel>> GetPrivilegesForCurrentUser();
		Task<IEnumerable<PrivilegeModel>> GetPrivilegesForUser(int userId);
		Task SwitchPrivilegeForCurrentUser(string privilegeName);
		Task SwitchPrivilegeForUser(string privilegeName, int userId);
	}
}
