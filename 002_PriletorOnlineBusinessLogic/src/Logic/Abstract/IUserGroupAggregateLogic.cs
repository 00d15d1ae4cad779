/*
 * Declares one synchronous Update call that takes a ConnectionInfo and returns nothing.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IUserGroupAggregateLogic
    {
        void Update(ConnectionInfo connectionInfo);
    }
}
