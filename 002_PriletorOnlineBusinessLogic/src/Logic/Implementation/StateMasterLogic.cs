/*
 * Lists the state names treated as completed for samples. It reads them from the state master
 * through IStateMasterQueries.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class StateMasterLogic : IStateMasterLogic
    {
        private readonly IStateMasterQueries _stateMasterQueries;

        public StateMasterLogic(IStateMasterQueries stateMasterQueries)
        {
            _stateMasterQueries = stateMasterQueries;
        }

        public async Task<IEnumerable<string>> GetCompletedStatuses()
        {
            // Completed here means sample states whose state type is RETIRED. Both filter values
            // are fixed strings.
            var states = await _stateMasterQueries.GetStatuses(new StateMasterFilter
            {
                ObjectType = "SAMPLE",
                StateType = "RETIRED"
            });

            // The Select is deferred, so the names are projected each time the caller enumerates
            // the result.
            return states.Select(x => x.StateName);
        }
    }
}
