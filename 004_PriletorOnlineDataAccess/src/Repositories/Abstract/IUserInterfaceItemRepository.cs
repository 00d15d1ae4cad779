using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    /// <summary>
    /// The user interface items that permissions apply to.
    /// </summary>
    public interface IUserInterfaceItemRepository : IBaseRepository<UserInterfaceItemModel>
    {
    }
}
