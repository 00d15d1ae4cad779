/*
 * Stores and reads links between a named group and a role. Each call opens its own database
 * context from the context factory with the application's connection info and disposes it before
 * returning, so no state is kept between calls. Writes are saved at once, and reads turn entities
 * into models through GroupRoleConverter. A link can be deleted by its id or by its group name and
 * role id pair, and GetByUniqueKeyAsync also looks it up by that pair; updating a link is not
 * supported.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class GroupRoleRepository : InitRepository, IGroupRoleRepository
    {
        public GroupRoleRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
        }

        public async Task<GroupRoleModel> Create(GroupRoleModel model)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The entity is created through the set rather than with new, then filled from the
                // model by the converter before it is added.
                var entity = dbContext.GroupRoles.Create();

                GroupRoleConverter.PopulateNewEntity(model, entity);
                dbContext.GroupRoles.Add(entity);
                await dbContext.SaveChangesAsync();

                // The model is built only after the save, so any values the store generates, such
                // as the key, are already on the entity.
                return GroupRoleConverter.ToModel(entity);
            }
        }

        public async Task Delete(int id)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var entity = await dbContext.GroupRoles.FindAsync(id);

                // An unknown id is a silent no-op: nothing is removed and no save is issued.
                if (entity != null)
                {
                    dbContext.GroupRoles.Remove(entity);
                    await dbContext.SaveChangesAsync();
                }
            }
        }

        public async Task Delete(GroupRoleModel model)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Every row with this group name and role id goes, so duplicates of the pair are
                // removed together; an empty match skips the save.
                var entities = await dbContext.GroupRoles.Where(x => x.GroupName == model.GroupName && x.RoleId == model.RoleId).ToListAsync();
                if (entities.Any())
                {
                    dbContext.GroupRoles.RemoveRange(entities);
                    await dbContext.SaveChangesAsync();
                }
            }
        }

        public async Task<System.Collections.Generic.IEnumerable<GroupRoleModel>> GetAllAsync()
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The group and role of each link are loaded eagerly in the same query as the
                // link.
                var entities = await dbContext.GroupRoles.Include(gr => gr.Ogroup).Include(gr => gr.Role).ToListAsync();

                return entities.Select(gr =>
                {
                    return GroupRoleConverter.ToModel(gr);
                });
            }
        }

        public async Task<GroupRoleModel> GetByIdAsync(int id)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Unlike GetByUniqueKeyAsync, this lookup loads the group and role with the link;
                // a missing id passes null to the converter.
                var entity = await dbContext.GroupRoles.Include(gr => gr.Ogroup).Include(gr => gr.Role).FirstOrDefaultAsync(gr => gr.Id == id);

                return GroupRoleConverter.ToModel(entity);
            }
        }
        public async Task<GroupRoleModel> GetByUniqueKeyAsync(string groupName, int roleId)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The group name and role id pair is matched without loading the group or role
                // navigations.
                var entity = await dbContext.GroupRoles.FirstOrDefaultAsync(gr => gr.GroupName == groupName && gr.RoleId == roleId);

                return GroupRoleConverter.ToModel(entity);
            }
        }

        /// <summary>
        /// This rejects every input, so a link can only be added or removed.
        /// </summary>
        public Task Update(GroupRoleModel model)
        {
            throw new NotSupportedException();
        }
    }
}
