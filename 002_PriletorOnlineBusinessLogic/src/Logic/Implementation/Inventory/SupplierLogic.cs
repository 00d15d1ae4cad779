/*
 * Provides supplier operations: builds on BaseLogic<SupplierModel> with the supplier repository
 * and adds GetAllAsync, which returns every supplier model the repository gives back, without
 * paging.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Inventory;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Inventory
{
    public class SupplierLogic : BaseLogic<SupplierModel>, ISupplierLogic
    {
        private readonly ISupplierRepository unitRepository;

        public SupplierLogic(IApplicationContext appContext, ISupplierRepository repository) : base(appContext, repository)
        {
            // The field named unitRepository holds the supplier repository passed to the
            // constructor.
            unitRepository = repository;
        }

        public async Task<IEnumerable<SupplierModel>> GetAllAsync()
        {
            return await unitRepository.GetAllAsync();
        }
    }
}
