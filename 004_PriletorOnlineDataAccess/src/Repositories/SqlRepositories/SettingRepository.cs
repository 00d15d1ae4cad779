/*
 * Reads and writes key/value settings through Entity Framework, converting between stored entities
 * and SettingModel with SettingConverter. Each method opens its own context from the context
 * factory using the current connection info and disposes it before returning, so no tracked state
 * carries between calls.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using SettingEntity = Priletor.Online.DataAccess.Entities.Setting;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class SettingRepository : InitRepository, ISettingRepository
    {
        public SettingRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
        { }

        public async Task<SettingModel> Create(SettingModel model)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The model returned at the end is built from this saved entity, not from the
                // input model.
                SettingEntity entity = dbContext.Settings.Create();
                SettingConverter.PopulateNewEntity(model, entity);
                dbContext.Settings.Add(entity);
                try
                {
                    await dbContext.SaveChangesAsync();
                }
                catch { throw; }
                return SettingConverter.ToModel(entity);
            }
        }

        public Task Delete(int id)
        {
            throw new NotImplementedException();
        }

        public async Task<IEnumerable<SettingModel>> GetAllAsync()
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // ToListAsync loads every row before the context is disposed; the later Select is
                // deferred but runs over this in-memory list, so enumerating the result afterwards
                // never touches the disposed context.
                var settingsEntities = await dbContext.Settings
                    .ToListAsync();

                return settingsEntities
                    .Select<SettingEntity, SettingModel>(s => SettingConverter.ToModel(s));
            }
        }

        public Task<SettingModel> GetByIdAsync(int id)
        {
            throw new NotImplementedException();
        }

        public async Task<SettingModel> GetByNameAsync(string name)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // FindAsync matches on the primary key, so the setting name serves as the key
                // value, the same value Update reads from model.Key.
                SettingEntity entity = await dbContext.Settings.FindAsync(name);
                return SettingConverter.ToModel(entity);
            }
        }

        public async Task Update(SettingModel model)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The entity loaded here is tracked, so changing it in place lets SaveChangesAsync
                // write the change without re-attaching it.
                var entity = await dbContext.Settings.FindAsync(model.Key);

                // A missing key raises ObjectNotFoundException rather than inserting a new
                // setting.
                if (entity != null)
                {
                    SettingConverter.PopulateEntity(model, entity);
                    await dbContext.SaveChangesAsync();
                }
                else
                    throw new ObjectNotFoundException("No Key Value pair was found with the key: " + model.Key);
            }
        }
    }
}
