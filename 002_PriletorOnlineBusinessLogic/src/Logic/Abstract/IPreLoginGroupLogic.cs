/*
 * Declares an asynchronous read of pre-login group configuration documents, taking an explicit
 * connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.SIMC.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IPreLoginGroupLogic
	{
		Task<IEnumerable<DocumentObject>> GetPreLoginGroupConfigurationDocs(ConnectionInfo connectionInfo);
	}
}
