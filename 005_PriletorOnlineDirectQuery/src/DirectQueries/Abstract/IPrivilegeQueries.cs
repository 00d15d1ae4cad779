using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provides methods to work with database privileges
    /// </summary>
    public interface IPrivilegeQueries
    {
        /// <summary>
        /// Retrieves list of privileges by user id
        /// </summary>
        /// <param name="userId">User id</param>
        /// <returns>List of privileges</returns>
        Task<IEnumerable<PrivilegeModel>> GetPrivileges(int userId);

        /// <summary>
        /// Adds or removes privilege to user
        /// </summary>
        /// <param name="privilegeName">Privilege name to add or remove</param>
        /// <param name="userId">User Id</param>
        /// <returns>Task</returns>
        Task SwitchPrivilege(string privilegeName, int userId);

        /// <summary>
        /// Checks if privilege exists in db
        /// </summary>
        /// <param name="privilegeName">Privilege name to add or remove</param>
        /// <returns>Task</returns>
        Task<bool> IsPrivilegeExists(string privilegeName);
    }
}
