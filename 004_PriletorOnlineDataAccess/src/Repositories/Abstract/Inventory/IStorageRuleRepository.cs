using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Inventory
{
    /// <summary>
    /// Storage rules, read as entities.
    /// </summary>
    public interface IStorageRuleRepository : IBaseRep<StorageRule>
    {
    }
}
