/*
 * Stores and removes links between users and roles through Entity Framework, using
 * UserRoleConverter to convert between entities and models. Each data method opens its own context
 * from ContextFactory with the application's connection info and disposes it before returning, so
 * no tracked entities are shared between calls. Lookups and deletes go either by the row Id or by
 * the user/role pair, and Update is not supported.
 */
using System.Collections.Generic;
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
    public class UserRoleRepository : InitRepository, IUserRoleRepository
    {
        /// <see cref="InitRepository"/>
        public UserRoleRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
        }

        public async Task<UserRoleModel> Create(UserRoleModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // The entity comes from the set's Create and is converted only after
                // SaveChangesAsync, so values the database sets during the save appear in the
                // returned model.
                var entity = dbContext.UserRoles.Create();
                UserRoleConverter.PopulateNewEntity(model, entity);
                dbContext.UserRoles.Add(entity);
                await dbContext.SaveChangesAsync();

                return UserRoleConverter.ToModel(entity);
            }
        }

        public async Task Delete(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var entity = await dbContext.UserRoles.FindAsync(id);
                // A missing Id is ignored rather than reported, and no save is issued.
                if (entity == null) return;

                dbContext.UserRoles.Remove(entity);
                await dbContext.SaveChangesAsync();
            }
        }

        public async Task Delete(UserRoleModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Matches on the user/role pair instead of Id and removes every matching row, so
                // duplicate pairs all go; with no match nothing is saved.
                var entities = await dbContext.UserRoles.Where(x => x.UserId == model.UserId && x.RoleId == model.RoleId).ToListAsync();
                if (entities.Any())
                {
                    dbContext.UserRoles.RemoveRange(entities);
                    await dbContext.SaveChangesAsync();
                }
            }
        }

        public async Task<IEnumerable<UserRoleModel>> GetAllAsync()
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // ToListAsync runs the query, eager-loading Userhead and Role, before the context
                // is disposed; the deferred Select then works only over the in-memory list.
                return (await dbContext.UserRoles.Include(ur => ur.Userhead).Include(ur => ur.Role).ToListAsync()).Select(
                    ur => UserRoleConverter.ToModel(ur));
            }
        }

        public async Task<UserRoleModel> GetByIdAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // When no row has this Id, FirstOrDefaultAsync yields null and that null is passed
                // straight to ToModel.
                return UserRoleConverter.ToModel(await dbContext.UserRoles.Include(ur => ur.Userhead).Include(ur => ur.Role)
                    .FirstOrDefaultAsync(ur => ur.Id == id));
            }
        }

        public async Task<UserRoleModel> GetByUniqueKeyAsync(int userId, int roleId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Unlike GetByIdAsync, no Include is applied here, so Userhead and Role are not
                // eager-loaded.
                return UserRoleConverter.ToModel(await dbContext.UserRoles.FirstOrDefaultAsync(ur => ur.UserId == userId && ur.RoleId == roleId));
            }
        }

        public async Task RemoveByRoleIdAsync(int roleId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // All links for the role are loaded and removed in one save; an empty list still
                // reaches SaveChangesAsync.
                var entities = await dbContext.UserRoles.Where(p => p.RoleId == roleId).ToListAsync();
                dbContext.UserRoles.RemoveRange(entities);
                await dbContext.SaveChangesAsync();
            }
        }

        public Task Update(UserRoleModel model)
        {
            // Always throws, so links here change only through Create and Delete.
            throw new System.NotSupportedException();
        }
    }
}
