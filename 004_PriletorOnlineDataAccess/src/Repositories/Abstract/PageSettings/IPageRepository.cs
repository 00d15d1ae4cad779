using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.PageSettings
{
    /// <summary>
    /// Customizable pages, read as entities.
    /// </summary>
    public interface IPageRepository : IBaseRep<Page>
    {
    }
}
