/*
 * Declares saving a security log entry, which returns a long, and saving logout events.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface ISecurityLogLogic
	{
		Task<long> SaveSecurityLog(SecurityLogModel model);
		Task SaveLogoutEvent();

		/// <summary>
		/// connectionInfo defaults to null.
		/// </summary>
		Task SaveLogoutEvent(long hSec, ConnectionInfo connectionInfo = null);
	}
}
