/*
 * Setting models, with lookup of one setting by name.
 */
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface ISettingRepository : IBaseRepository<SettingModel>
    {
        Task<SettingModel> GetByNameAsync(string name);
    }
}
