using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Inventory
{
    /// <summary>
    /// Units of measure; only the full list is read.
    /// </summary>
    public interface IUnitRepository : IBaseRepository<UnitModel>
    {
    }
}
