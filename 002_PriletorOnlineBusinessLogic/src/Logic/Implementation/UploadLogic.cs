/*
 * Stores, reads and deletes upload records through one repository, which the base class is also
 * given. Create and Update stamp the model with the current user from the application context and
 * the UTC time before saving. Every other method passes its arguments straight through.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Upload;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UploadLogic : BaseLogic<UploadModel>, IUploadLogic
    {
        private readonly IUploadRepository repository;

        public UploadLogic(
            IApplicationContext appContext,
            IUploadRepository repository)
            : base(appContext, repository)
        {
            this.repository = repository;
        }

        public async Task<UploadModel> Create(UploadModel model)
        {
            // The stamps are written onto the caller's model itself, so that object carries them
            // after the call.
            model.CreatedBy = ApplicationContext.UserId;
            model.CreatedOn = DateTime.UtcNow;
            return await this.repository.Create(model);
        }

        public async Task<IEnumerable<UploadModel>> GetAllAsync()
        {
            return await this.repository.GetAllAsync();
        }

        public async Task Update(UploadModel model)
        {
            model.UpdatedBy = ApplicationContext.UserId;
            model.UpdatedOn = DateTime.UtcNow;
            await this.repository.Update(model);
        }

        public async Task<UploadModel> GetByIdAsync(int id)
        {
            return await this.repository.GetByIdAsync(id);
        }

        /// <summary>
        /// Takes a sample number rather than the numeric upload id.
        /// </summary>
        public async Task<IEnumerable<UploadModel>> GetBySampleIdAsync(string sampNo)
        {
            return await this.repository.GetBySampleIdAsync(sampNo);
        }

        public async Task<UploadTypeModel> GetTypeById(int typeId)
        {
            return await this.repository.GetTypeById(typeId);
        }

        public async Task DeleteAsync(int id)
        {
            await this.repository.Delete(id);
        }

        /// <summary>
        /// Removes several uploads in one repository call instead of one delete per id.
        /// </summary>
        public async Task DeleteAsync(IEnumerable<int> ids)
        {
            await this.repository.DeleteAsync(ids);
        }
    }
}
