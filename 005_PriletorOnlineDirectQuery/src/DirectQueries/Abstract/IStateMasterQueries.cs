/*
 * Reads statuses as StateMasterModel items that match a StateMasterFilter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IStateMasterQueries
    {
        Task<IEnumerable<StateMasterModel>> GetStatuses(StateMasterFilter filter);
    }
}
