/*
 * Provides product operations: common ones are inherited from BaseLogic<ProductModel>, which is
 * given the same repository, and a paged product search is added that forwards straight to that
 * repository.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Inventory;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Inventory
{
    public class ProductLogic : BaseLogic<ProductModel>, IProductLogic
    {

        private readonly IProductRepository productRepository;

        public ProductLogic(IApplicationContext appContext, IProductRepository repository) : base(appContext, repository)
        {
            // Keeps its own reference typed as IProductRepository so the product-specific Search
            // can be called.
            productRepository = repository;
        }


        public async Task<PageResponse<ProductModel>> Search(PageRequest<ProductFilter> request)
        {
            return await productRepository.Search(request);
        }

    }
}
