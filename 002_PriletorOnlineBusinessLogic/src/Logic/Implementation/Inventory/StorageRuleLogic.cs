/*
 * Gives the business layer storage rules by awaiting every record from the injected repository and
 * converting each one to a StorageRuleModel.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Inventory;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Inventory
{
    public class StorageRuleLogic : IStorageRuleLogic
    {
        private readonly IStorageRuleRepository repository;

        public StorageRuleLogic(IStorageRuleRepository repository)
        {
            this.repository = repository;
        }
        public async Task<IEnumerable<StorageRuleModel>> GetAllAsync()
        {
            // Select is deferred, so ToModel runs each time the caller enumerates the result, not
            // when the task completes.
            return (await repository.GetAsync()).Select(s => s.ToModel());
        }
    }
}
