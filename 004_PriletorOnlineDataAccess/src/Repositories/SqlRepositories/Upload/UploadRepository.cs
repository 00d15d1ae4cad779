/*
 * Stores and reads upload records, opening a fresh context from the factory with the application's
 * connection info in each method and disposing it before returning. The converters map between
 * entities and models in both directions. Deleting an upload first clears user extension
 * references to it and removes its sample image rows, then removes the upload, and saves all of it
 * in one SaveChangesAsync call. Listing all uploads and updating throw NotSupportedException.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Upload;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Upload
{
    public class UploadRepository : InitRepository, IUploadRepository
    {
        public UploadRepository(IApplicationContext appContext, IContextFactory contextFactory) 
            : base(appContext, contextFactory)
        {
        }

        public async Task<UploadModel> Create(UploadModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The entity is made by the set's Create, filled from the model, then added and
                // saved; the returned model is built from the saved entity, so a key generated by
                // the database on save can appear in it.
                var entity = dbContext.Uploads.Create();
                UploadConverter.PopulateNewEntity(model, entity);

                dbContext.Uploads.Add(entity);
                await dbContext.SaveChangesAsync();

                return UploadConverter.ToModel(entity);
            }
        }

        public async Task Delete(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Only the first user extension pointing at this upload is found; its reference is
                // set to null, and the extension row itself is kept.
                var userExtension = await dbContext.UserExtensions.FirstOrDefaultAsync(ex => ex.UploadId == id);
                if(userExtension  != null)
                {
                    userExtension.UploadId = null;
                }

                // Likewise only the first sample image with this upload id is removed.
                var sampleImage = await dbContext.SampleImages.FirstOrDefaultAsync(i => i.UploadId == id);
                if (sampleImage != null)
                {
                    dbContext.SampleImages.Remove(sampleImage);
                }

                var upload = await dbContext.Uploads.FirstOrDefaultAsync(u => u.Id == id);
                if (upload != null)
                {
                    dbContext.Uploads.Remove(upload);
                }

                // One save covers the cleared reference and both removals; an id that matches
                // nothing still reaches this save, with no changes to write.
                await dbContext.SaveChangesAsync();
            }
        }

        public async Task DeleteAsync(IEnumerable<int> ids)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The HasValue check skips extensions with no upload. Unlike Delete, every
                // matching extension has its reference cleared and every matching sample image is
                // removed.
                var userExtensions = await dbContext.UserExtensions.Where(ex => ex.UploadId.HasValue && ids.Contains(ex.UploadId.Value)).ToListAsync();
                foreach (var userEx in userExtensions)
                {
                    userEx.UploadId = null;
                }

                var sampleImages = await dbContext.SampleImages.Where(i => ids.Contains(i.UploadId)).ToListAsync();
                foreach (var image in sampleImages)
                {
                    dbContext.SampleImages.Remove(image);
                }

                var uploads = await dbContext.Uploads.Where(u => ids.Contains(u.Id)).ToListAsync();
                dbContext.Uploads.RemoveRange(uploads);

                await dbContext.SaveChangesAsync();
            }
        }

        public Task<IEnumerable<UploadModel>> GetAllAsync()
        {
            throw new NotSupportedException();
        }

        public async Task<UploadModel> GetByIdAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                return UploadConverter.ToModel(await dbContext.Uploads
                    .Include(x => x.UploadType)
                    .FirstOrDefaultAsync(x => x.Id == id));
            }
        }

        public async Task<IEnumerable<UploadModel>> GetBySampleIdAsync(string sampNo)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Picks uploads with at least one sample image whose SampleId equals sampNo,
                // loading each one's UploadType.
                var uploads = dbContext.Uploads.Include(x => x.UploadType).Where(x => x.SampleImages.Any(i => i.SampleId == sampNo));

                // ToListAsync runs the query while the context is open; the Select over that list
                // is lazy, so each entity is converted only when the caller enumerates the result.
                return (await uploads.ToListAsync()).Select(x =>
                {
                    return UploadConverter.ToModel(x);
                });
            }
        }

        public async Task<UploadTypeModel> GetTypeById(int typeId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // FindAsync looks the type up by its primary key.
                return UploadTypeConverter.ToModel(await dbContext.UploadTypes.FindAsync(typeId));
            }
        }

        public Task Update(UploadModel model)
        {
            throw new NotSupportedException();
        }
    }
}
