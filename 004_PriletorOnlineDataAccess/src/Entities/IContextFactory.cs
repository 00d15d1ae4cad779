/*
 * Hands out IPriletorDB contexts for a ConnectionInfo, through either GetContext or
 * GetContextOnce.
 */
using System.Data.Common;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DataAccess.Entities
{
    public interface IContextFactory
    {
        IPriletorDB GetContext(ConnectionInfo connectionInfo);
        IPriletorDB GetContextOnce(ConnectionInfo connectionInfo);
    }

}
