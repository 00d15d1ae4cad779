/*
 * Stores and reads roles and their permissions through Entity Framework. Each method opens its own
 * context from ContextFactory using ApplicationContext.ConnectionInfo and disposes it before
 * returning, so no tracked entities carry over between calls. RoleConverter and
 * PermissionConverter translate between models and entities in both directions. Creation goes only
 * through CreateWithPermissions, which saves a role together with its permissions. Deletion first
 * removes the rows that refer to the role, and only then the role itself.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
	public class RoleRepository : InitRepository, IRoleRepository
	{
		public RoleRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
		{
		}

		/// <summary>
		/// Plain creation is refused, so a role can only be added through CreateWithPermissions.
		/// </summary>
		public Task<RoleModel> Create(RoleModel model)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The role and all its permissions are written in one SaveChangesAsync call, so either all
		/// of them are stored or none are. An empty rolePermissions creates the role with no
		/// permissions.
		/// </summary>
		public async Task<RoleModel> CreateWithPermissions(RoleModel model, IEnumerable<PermissionModel> rolePermissions)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var roleEntity = dbContext.Roles.Create();
				RoleConverter.PopulateNewEntity(model, roleEntity);

				dbContext.Roles.Add(roleEntity);
				foreach (var permissionModel in rolePermissions)
				{
					var permissionEntity = dbContext.Permissions.Create();
					PermissionConverter.PopulateNewEntity(permissionModel, permissionEntity);
					// Linking through the navigation property rather than a key value lets Entity
					// Framework fill in the role's generated id once the role row is inserted.
					permissionEntity.Role = roleEntity;
					dbContext.Permissions.Add(permissionEntity);
				}
				await dbContext.SaveChangesAsync();
				return RoleConverter.ToModel(roleEntity);
			}
		}

		/// <summary>
		/// An id with no matching role does nothing and raises no error.
		/// </summary>
		public async Task Delete(int id)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var roleEntity = await dbContext.Roles.FindAsync(id);
				if (roleEntity != null)
				{
					// Permission, user-role and group-role rows that refer to this role are marked
					// for removal first, and everything is saved together, so no remaining row
					// points at the removed role.
					var permissions = await dbContext.Permissions.Where(p => p.RoleId == id).ToListAsync();
					dbContext.Permissions.RemoveRange(permissions);

					var userRoles = await dbContext.UserRoles.Where(p => p.RoleId == id).ToListAsync();
					dbContext.UserRoles.RemoveRange(userRoles);

					var groupRoles = await dbContext.GroupRoles.Where(p => p.RoleId == id).ToListAsync();
					dbContext.GroupRoles.RemoveRange(groupRoles);

					dbContext.Roles.Remove(roleEntity);
					await dbContext.SaveChangesAsync();
				}
			}
		}

		public async Task<IEnumerable<RoleModel>> GetAllAsync()
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var roleEntities = await dbContext.Roles.ToListAsync();
				// The entities are loaded before the context is disposed, but the conversion to
				// models runs only when the caller enumerates the result.
				return roleEntities.Select(g => RoleConverter.ToModel(g));
			}
		}

        /// <summary>
        /// System roles come first (true sorts above false in descending order), then names in the
        /// chosen direction. Any value other than SortOrder.Asc gives descending names.
        /// </summary>
        public async Task<IEnumerable<RoleModel>> GetAllAsync(SortOrder sortOrder)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                //return System data first 
                var queriableEntities = dbContext.Roles.OrderByDescending(r => r.IsSystem);
                if(sortOrder == SortOrder.Asc)
                {
                    queriableEntities =  queriableEntities.ThenBy(r => r.Name);
                }
                else
                {
                    queriableEntities =  queriableEntities.ThenByDescending(r => r.Name);
                }
                var roleEntities = await queriableEntities.ToListAsync();
                // ToList runs the conversion while the context is still open.
                return roleEntities.Select(g => RoleConverter.ToModel(g)).ToList();
            }
        }

		public async Task<RoleModel> GetByIdAsync(int id)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				// Loads the role with its groups, and its users with their extension, upload and
				// upload type, all in one query. If no id matches, a null entity is passed to the
				// converter.
				var entity = await dbContext.Roles.Include(r => r.GroupRoles.Select(gr => gr.Ogroup))
													.Include(r => r.UserRoles.Select(ur => ur.Userhead.UserExtension))
													.Include(r => r.UserRoles.Select(ur => ur.Userhead.UserExtension.Upload))
                                                    .Include(r => r.UserRoles.Select(ur => ur.Userhead.UserExtension.Upload.UploadType))
                                                    .FirstOrDefaultAsync(r => r.Id == id);
				return RoleConverter.ToModel(entity);
			}
		}

		public async Task<RoleModel> GetByNameAsync(string name)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var entity = await dbContext.Roles.FirstOrDefaultAsync(r => r.Name == name);
				return RoleConverter.ToModel(entity);
			}
		}

		public async Task Update(RoleModel model)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				// FindAsync checks entities already tracked by this context before it queries the
				// database. An unknown id throws instead of silently doing nothing.
				var roleEntity = await dbContext.Roles.FindAsync(model.Id);
				if (roleEntity != null)
				{
					RoleConverter.PopulateEntity(model, roleEntity);
					await dbContext.SaveChangesAsync();
				}
				else
				{
					throw new ObjectNotFoundException($"No Roles was found with the id: {model.Id}");
				}
			}
		}
	}
}
