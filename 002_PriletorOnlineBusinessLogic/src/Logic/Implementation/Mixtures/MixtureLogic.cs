/*
 * Creates, reads and updates mixtures through IMixtureRepository, and stamps audit fields from
 * IApplicationContext before the models reach the repository. Create and Update both stage the
 * mixture entity first. They then call UpdateUploads to bring the entity's upload links in line
 * with the model's Uploads list. Only after that do they call SaveAsync once, so the mixture
 * changes and the upload changes are saved together. A save failure goes through
 * CheckMixtureAndThrow, which throws it again, and MixtureConverter turns entities into models.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Mixtures;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Repositories.Abstract.Mixtures;
using Priletor.Online.DataAccess.SqlConverters.Mixtures;
using Priletor.Online.Models;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Mixtures
{
    public class MixtureLogic : IMixtureLogic
    {
        private readonly IApplicationContext applicationContext;
        private readonly IMixtureRepository mixtureRepository;

        public MixtureLogic(IApplicationContext applicationContext, IMixtureRepository mixtureRepository)
        {
            this.applicationContext = applicationContext;
            this.mixtureRepository = mixtureRepository;
        }

        /// <summary>
        /// Passes true as the second argument to GetAsync, while Update passes false. The entity
        /// goes straight to MixtureConverter with no null check here.
        /// </summary>
        public async Task<MixtureModel> GetByIdAsync(int id)
        {
            return MixtureConverter.ToMixtureModel(await mixtureRepository.GetAsync(id, true));
        }

        public async Task<MixtureModel> Create(MixtureModel model)
        {
            model.CreatedBy = applicationContext.UserId;
            model.CreatedOn = DateTime.UtcNow;

            // Each component gets the same user id as the parent and its own UtcNow reading. A
            // null MixtureComponents collection throws here, before anything reaches the
            // repository.
            foreach (var mixtureComponentModel in model.MixtureComponents)
            {
                mixtureComponentModel.CreatedBy = applicationContext.UserId;
                mixtureComponentModel.CreatedOn = DateTime.UtcNow;
            }

            // The returned entity is used to attach uploads and also as the result. It is
            // converted to a model only after SaveAsync has succeeded.
            var mixture = await mixtureRepository.Create(model);
            await UpdateUploads(model, mixture);

            try
            {
                await mixtureRepository.SaveAsync();
            }
            catch (Exception exception)
            {
                await CheckMixtureAndThrow(model, exception);
            }

            return MixtureConverter.ToMixtureModel(mixture);
        }

        public async Task Update(MixtureModel model)
        {
            model.UpdatedBy = applicationContext.UserId;
            model.UpdatedOn = DateTime.UtcNow;

            // Loads the existing entity so that PopulateEntity can copy the model's values onto it
            // before the save. A missing id throws ObjectNotFoundException, and nothing is staged
            // in that case.
            var mixture = await mixtureRepository.GetAsync(model.Id, false);

            if (mixture == null)
            {
                throw new ObjectNotFoundException($"No Mixture was found with the id: {model.Id}");
            }

            MixtureConverter.PopulateEntity(model, mixture);
            await UpdateUploads(model, mixture);

            try
            {
                await mixtureRepository.SaveAsync();
            }
            catch (Exception exception)
            {
                await CheckMixtureAndThrow(model, exception);
            }
        }

        /// <summary>
        /// Matches inventory.InventoriesUploads to mixtureModel.Uploads by UploadId. A null Uploads
        /// leaves the links untouched. Ids on the entity but not in the model are removed through
        /// the repository, ids in both are updated in place, and ids only in the model get a new
        /// entity. For example, entity ids {1,2,3} and model ids {2,4} remove 1 and 3, update 2 and
        /// add 4.
        /// </summary>
        private async Task UpdateUploads(MixtureModel mixtureModel, DataAccess.Entities.Inventory inventory)
        {
            if (mixtureModel.Uploads == null)
            {
                return;
            }

            var uploadIdsForDelete = System.Linq.Enumerable
                .Except(System.Linq.Enumerable.Select(inventory.InventoriesUploads, x => x.UploadId),
                System.Linq.Enumerable.Select(mixtureModel.Uploads, x => x.UploadId)).ToArray();

            if (uploadIdsForDelete.Length != 0)
            {
                await mixtureRepository.RemoveUploadAsync(inventory.Id, uploadIdsForDelete, false);
            }

            int order = 1;

            // Loops over a ToList copy of the model's uploads. SingleOrDefault throws if the
            // entity holds two links with the same UploadId.
            foreach (var inventoryUploadModel in mixtureModel.Uploads.ToList())
            {
                var inventoriesUpload = inventory.InventoriesUploads.SingleOrDefault(x => x.UploadId == inventoryUploadModel.UploadId);

                if (inventoriesUpload == null)
                {
                    inventoryUploadModel.OrderNumber = order;
                    // New link entities come from the repository and are added to the entity's
                    // collection, so the caller's later SaveAsync stores them.
                    inventoriesUpload = (InventoriesUpload)mixtureRepository.CreateUpload();
                    inventoryUploadModel.PopulateNewEntity(inventoriesUpload);
                    inventory.InventoriesUploads.Add(inventoriesUpload);
                }
                else
                {
                    inventoryUploadModel.OrderNumber = order;
                    inventoryUploadModel.PopulateEntity(inventoriesUpload);
                }

                order = 0;
            }
        }
                
        private Task CheckMixtureAndThrow(MixtureModel mixtureModel, Exception ex)
        {            
            throw ex;
        }
    }
}
