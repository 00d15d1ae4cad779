using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provides methods to select/insert/update/remove PSPriority object
    /// </summary>
    public interface IPSScheduleQueries
    {
        /// <summary>
        /// Returns the available schedule status values as plain strings.
        /// </summary>
        Task<IEnumerable<string>> GetPSScheduleStatuses();

        /// <summary>
        /// Get all departments where acess for schedule.
        /// </summary>
        /// <param name="filterPlItem">The part of ending plItem.</param>
        Task<IEnumerable<string>> GetPSScheduleDepartments(string pickListName, string filterPlItem = "");

        /// <summary>
        /// Get all priorities.
        /// </summary>
        /// <returns>The list of PSPRIORITY</returns>
        Task<IEnumerable<PSPriorityModel>> GetPSPriorities();
    }
}
