/*
 * Provides unit operations: builds on BaseLogic<UnitModel> with the unit repository and adds
 * GetAllAsync, which returns the repository's full unit list without paging.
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
    public class UnitLogic : BaseLogic<UnitModel>, IUnitLogic
    {
        private readonly IUnitRepository unitRepository;

        public UnitLogic(IApplicationContext appContext, IUnitRepository repository) : base(appContext, repository)
        {
            // Keeps the repository typed as IUnitRepository, since GetAllAsync is called through
            // that interface.
            unitRepository = repository;
        }

        public async Task<IEnumerable<UnitModel>> GetAllAsync()
        {
            return await unitRepository.GetAllAsync();
        }
    }
}
