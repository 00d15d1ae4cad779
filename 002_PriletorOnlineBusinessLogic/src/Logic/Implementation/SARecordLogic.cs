/*
 * Passes SARecordModel create, read and update calls straight to its repository. It adds no
 * validation and sets no creator or updater fields.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SARecordLogic : BaseLogic<SARecordModel>, ISARecordLogic
    {
        private readonly ISARecordRepository saRecordRepository;

        public SARecordLogic(IApplicationContext appContext, ISARecordRepository repository)
            : base(appContext, repository)
        {
            this.saRecordRepository = repository;
        }

        /// <summary>
        /// The model is stored as supplied, so audit fields are saved only if the caller has set
        /// them.
        /// </summary>
        public async Task<SARecordModel> Create(SARecordModel model)
        {
            return await saRecordRepository.Create(model);
        }

        public async Task<IEnumerable<SARecordModel>> GetAllAsync()
        {
            return await saRecordRepository.GetAllAsync();
        }

        public async Task<SARecordModel> GetByIdAsync(int id)
        {
            return await saRecordRepository.GetByIdAsync(id);
        }

        public async Task Update(SARecordModel model)
        {
            await saRecordRepository.Update(model);
        }
    }
}
