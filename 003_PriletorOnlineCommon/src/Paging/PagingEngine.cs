/*
 * Runs an Entity Framework query asynchronously, either as a count or as one page of rows. Skip
 * and Take are applied only when positive, so zero or negative values read from the start or
 * return every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;

namespace Priletor.Online.Common.Paging
{
	public class PagingEngine<T> : IPagingEngine<T> where T : class
	{
		private readonly IQueryable<T> query;
		private readonly int skip;
		private readonly int take;

		public PagingEngine(IQueryable<T> query, int skip, int take)
		{
			this.query = query;
			this.skip = skip;
			this.take = take;
		}

		public async Task<int> GetTotalCountAsync()
		{
			return await query.CountAsync();
		}

		public async Task<IEnumerable<T>> GetPageItemsAsync()
		{
			var pageQuery = query;

			if (skip > 0)
			{
				pageQuery = pageQuery.Skip(skip);
			}

			if (take > 0)
			{
				pageQuery = pageQuery.Take(take);
			}
            return await pageQuery.ToListAsync();
		}
	}
}
