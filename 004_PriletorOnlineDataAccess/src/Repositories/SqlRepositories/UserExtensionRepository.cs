/*
 * Creates, updates and reads user extensions through Entity Framework. Each method uses its own
 * short-lived context from ContextFactory, and UserExtensionConverter maps between models and
 * entities. Deleting and listing all extensions are refused with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
	public class UserExtensionRepository : InitRepository, IUserExtensionRepository
	{
		public UserExtensionRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
		{
		}

		public async Task<UserExtensionModel> Create(UserExtensionModel model)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var entity = dbContext.UserExtensions.Create();
				UserExtensionConverter.PopulateNewEntity(model, entity);
				dbContext.UserExtensions.Add(entity);
				await dbContext.SaveChangesAsync();
				return UserExtensionConverter.ToModel(entity);
			}
		}

		public Task Delete(int id)
		{
			throw new NotSupportedException();
		}

		public Task<IEnumerable<UserExtensionModel>> GetAllAsync()
		{
			throw new NotSupportedException();
		}

		public async Task<UserExtensionModel> GetByIdAsync(int id)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				// Only this single-id lookup eager-loads the related Userhead. If no id matches, a
				// null entity goes to the converter.
				var entity = await dbContext.UserExtensions.Include(ex => ex.Userhead).FirstOrDefaultAsync(ex => ex.Id == id);
				return UserExtensionConverter.ToModel(entity);
			}
		}

		/// <summary>
		/// Contains becomes an SQL IN list. Ids with no match are left out, so the result can be
		/// shorter than ids. For example, [3, 9] with only 3 stored yields one model. An empty
		/// array yields an empty result. Userhead is not loaded here, and the conversion is
		/// deferred until the result is enumerated.
		/// </summary>
		public async Task<IEnumerable<UserExtensionModel>> GetByIdAsync(int[] ids)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var entities = await dbContext.UserExtensions.Where(ex => ids.Contains(ex.Id)).ToListAsync();
				return entities.Select(ex => UserExtensionConverter.ToModel(ex));
			}
		}

		public async Task Update(UserExtensionModel model)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				// FindAsync looks in this context's tracked entities before the database. A
				// missing extension throws ObjectNotFoundException, and the exception names the
				// id.
				var entity = await dbContext.UserExtensions.FindAsync(model.Id);
				if (entity != null)
				{
					UserExtensionConverter.PopulateEntity(model, entity);
					await dbContext.SaveChangesAsync();
				}
				else
				{
					throw new ObjectNotFoundException($"No UserExtensions was found with the id: {model.Id}");
				}
			}
		}
	}
}
