/*
 * Works on Inventory entities like the inventory contract, but creates an Inventory from a
 * MixtureModel.
 */
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Mixtures
{
    public interface IMixtureRepository : IBaseRep<Entities.Inventory>, IBaseUploadRepository<InventoryUploadModel>
    {
        Task<Entities.Inventory> Create(MixtureModel model);
    }
}
