using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Inventory
{
    /// <summary>
    /// Suppliers; only the full list is read.
    /// </summary>
    public interface ISupplierRepository : IBaseRepository<SupplierModel>
    {
    }
}
