/*
 * Reads vendor products: it fetches one vendor product by id and runs paged, filtered searches,
 * both through IVendorProductRepository. It implements IVendorProductLogic directly rather than
 * deriving from BaseLogic.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Inventory;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Inventory
{
    public class VendorProductLogic : IVendorProductLogic
    {

        private readonly IVendorProductRepository repository;
        private readonly IApplicationContext appContext;

        public VendorProductLogic(IApplicationContext appContext, IVendorProductRepository repository)
        {
            this.repository = repository;
            this.appContext = appContext;
        }

        public async Task<VendorProductModel> GetByIdAsync(int id)
        {
            // The entity from GetAsync is turned into a model by VendorProductConverter, so what a
            // missing id yields depends on that converter.
            return VendorProductConverter.ToModel(await repository.GetAsync(id));
        }

        public async Task<PageResponse<VendorProductModel>> Search(PageRequest<VendorProductFilter> request)
        {
            return await repository.Search(request);
        }
    }
}
