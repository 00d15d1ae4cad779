/*
 * Serves process schedule lookups for statuses, departments and priorities, each fetched through
 * the injected schedule query object and returned asynchronously. Beyond the dependencies set in
 * the constructor, no state is kept between calls, so the methods can be called in any order.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.ProcessScheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class PSScheduleLogic : IPSScheduleLogic
    {
        #region Private Fields

        private readonly IApplicationContext _applicationContext;
        private readonly IPSScheduleQueries _psScheduleQueries;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IUserGroupQueries _userGroupQueries;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Dependencies are stored as given, without null checks, so a null query object only fails
        /// when a method uses it.
        /// </summary>
        public PSScheduleLogic(
            IApplicationContext applicationContext,
            IPSScheduleQueries psScheduleQueries,
            ISystemManagerQueries systemManagerQueries,
            IUserGroupQueries userGroupQueries)
        {
            _applicationContext = applicationContext;
            _psScheduleQueries = psScheduleQueries;
            _systemManagerQueries = systemManagerQueries;
            _userGroupQueries = userGroupQueries;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Obtener estatus del calendario de proceso
        /// </summary>
        public async Task<IEnumerable<string>> GetPSScheduleStatuses()
        {
            var statuses = await _psScheduleQueries.GetPSScheduleStatuses();
            // OrderBy uses the default culture-aware string comparer and is deferred, so sorting
            // runs when the caller enumerates the result.
            return statuses.OrderBy(x => x);
        }

        /// <summary>
        /// Obtener departamentos del calendario de proceso
        /// </summary>
        public async Task<IEnumerable<string>> GetPSScheduleDepartments(PSDeparmentsFilterModel filter)
        {
            // A null filter is allowed: filter?.Name then passes null as the name, alongside the
            // fixed PSDEPT key.
            return await _psScheduleQueries.GetPSScheduleDepartments("PSDEPT", filter?.Name);
        }

        /// <summary>
        /// Obtener prioridades del calendario de proceso
        /// </summary>
        public async Task<IEnumerable<PSPriorityModel>> GetPSPriorities()
        {
            // Priorities come back in the order the query yields; no sorting is applied here.
            return await _psScheduleQueries.GetPSPriorities();
        }

        #endregion Public Methods
    }
}
