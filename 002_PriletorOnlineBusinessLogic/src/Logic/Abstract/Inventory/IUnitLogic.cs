/*
 * Declares one asynchronous call, GetAllAsync, returning a sequence of unit models.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Inventory
{
    public interface IUnitLogic
    {
        Task<IEnumerable<UnitModel>> GetAllAsync();
    }
}
