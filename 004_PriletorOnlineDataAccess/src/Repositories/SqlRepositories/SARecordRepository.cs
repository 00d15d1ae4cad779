/*
 * Stores and reads SA records through Entity Framework. Each call opens and disposes its own
 * context built from ApplicationContext.ConnectionInfo. SARecordConverter maps between models and
 * entities, and deletion is refused.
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
	public class SARecordRepository : InitRepository, ISARecordRepository
	{
		public SARecordRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
		{
		}

		public async Task<SARecordModel> Create(SARecordModel model)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var entity = dbContext.SaRecords.Create();
				SARecordConverter.PopulateEntity(model, entity);
				// This is set after PopulateEntity, so the server's UTC time replaces any creation
				// time taken from the model.
				entity.CreatedOn = DateTime.UtcNow;
				dbContext.SaRecords.Add(entity);
				await dbContext.SaveChangesAsync();
				return SARecordConverter.ToModel(entity);
			}
		}

		public Task Delete(int id)
		{
			throw new NotSupportedException();
		}

		public async Task<IEnumerable<SARecordModel>> GetAllAsync()
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				var saRecords = await dbContext.SaRecords.ToListAsync();
				// The conversion to models is deferred until the caller enumerates the result.
				return saRecords.Select(g => SARecordConverter.ToModel(g));
			}
		}

		public async Task<SARecordModel> GetByIdAsync(int id)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{

				// If no id matches, null is passed to the converter.
				var entity = await dbContext.SaRecords.FirstOrDefaultAsync(r => r.Id == id);
				return SARecordConverter.ToModel(entity);
			}
		}

		public async Task Update(SARecordModel model)
		{
			using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
			{
				// An unknown id throws ObjectNotFoundException, and its message does not include
				// the id.
				var entity = await dbContext.SaRecords.FirstOrDefaultAsync(r => r.Id == model.Id);
				if (entity != null)
				{
					SARecordConverter.PopulateEntity(model, entity);
					await dbContext.SaveChangesAsync();
				}
				else
				{
					throw new ObjectNotFoundException("No SARecord was found");
				}
			}
		}
	}
}
