/*
 * Declares one asynchronous read of the completed status names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IStateMasterLogic
    {
        Task<IEnumerable<string>> GetCompletedStatuses();
    }
}
