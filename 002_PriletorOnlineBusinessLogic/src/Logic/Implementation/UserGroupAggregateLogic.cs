/*
 * Forwards a user group update to the user group service queries' Update with the given
 * connection. This class adds no logic or state beyond holding that dependency, which it receives
 * in its constructor.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;


namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UserGroupAggregateLogic : IUserGroupAggregateLogic
    {
        private readonly IUserGroupServiceQueries userGroupQueries;

        public UserGroupAggregateLogic(IUserGroupServiceQueries userGroupQueries)
        {
            this.userGroupQueries = userGroupQueries;
        }


        public void Update(ConnectionInfo connectionInfo)
        {
            userGroupQueries.Update(connectionInfo);
        }
    }
}
