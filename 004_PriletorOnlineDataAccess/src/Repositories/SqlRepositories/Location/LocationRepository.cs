/*
 * Reads locations, builds paged listings and removes location uploads on top of the shared base
 * repository and its context. GetAsync starts from the Locations set, adds eager loads chosen by
 * the EntityType flags, then narrows to one id. GetPagingEngine composes an optional filter and
 * then an ordering, and hands the still unexecuted IQueryable to a PagingEngine along with skip
 * and take. ApplyFilter and ApplySorting are its helpers. The upload methods create upload
 * entities from the context, or delegate removal to a generic base helper keyed on the LocationId
 * column.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Location;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Location
{
    public class LocationRepository : BaseRepository<Entities.Location>, ILocationRepository
    {
        public LocationRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
        }
        
        #region public methods
        public override async Task<Entities.Location> GetAsync(int id, bool lazy = false, params EntityType[] includes)
        {
            var context = GetContext(lazy);
            var query = context.Locations.AsQueryable();

            // Each recognised EntityType adds one eager Include. Flags with no branch here have no
            // effect on the query.
            if (includes.Contains(EntityType.Inventory))
            {
                query = query.Include(l => l.Inventories);
            }
            if (includes.Contains(EntityType.LocationUpload))
            {
                query = query.Include(l => l.LocationUploads);
            }
            // StorageRule takes precedence: it already includes the link rows, so
            // LocationStorageRule is only applied on its own when rules are not requested.
            if (includes.Contains(EntityType.StorageRule))
            {
                query = query.Include(l => l.LocationStorageRules.Select(ls => ls.StorageRule));
            }
            else if (includes.Contains(EntityType.LocationStorageRule))
            {
                query = query.Include(l => l.LocationStorageRules);
            }

            // Filtering by Id and then taking FirstOrDefault from the list yields null when no
            // location has that id.
            var locations = await query.Where(l => l.Id == id)
                .ToListAsync();
            
            return locations.FirstOrDefault();
        }

        public async Task<Entities.Location> GetByNameAsync(string name)
        {
            var context = GetContext();
            // Matches Name by plain equality in the query and returns null when no row matches.
            return await context.Locations.FirstOrDefaultAsync(i => i.Name == name);
        }

        public IPagingEngine<Entities.Location> GetPagingEngine(int skip, int take, string sortField,
            SortOrder sortOrder, LocationFilter filter)
        {
            // No query runs in this method. The filter and ordering are only composed here before
            // the query is handed to PagingEngine.
            IQueryable<Entities.Location> query = GetContext().Locations.AsQueryable();

            // A null filter leaves every location in the query.
            if (filter != null)
                query = ApplyFilter(query, filter);

            IQueryable<Entities.Location> ordered;
            // A null or empty sortField orders by ascending name and ignores sortOrder.
            if (string.IsNullOrEmpty(sortField))
                ordered = query.OrderBy(i => i.Name);
            else
                ordered = ApplySorting(query, sortField, sortOrder);

            query = ordered;

            return new PagingEngine<Entities.Location>(query, skip, take);
        }
        #endregion

        #region upload
        public IEntityUpload CreateUpload()
        {
            // DbSet.Create builds a new LocationUpload instance without adding it to the set.
            return GetContext().LocationUploads.Create();
        }

        public async Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true,
            bool throwNotFound = false)
        {
            var context = GetContext();
            // Passes the upload model and entity types and the foreign key column name
            // "LocationId" to the base helper. The uploads, save and throwNotFound arguments go
            // through unchanged.
            await this.RemoveUploadAsync<LocationUploadModel, LocationUpload>(context, uploads, entityId, "LocationId", save, throwNotFound);
        }
        #endregion

        #region private methods
        private IQueryable<Entities.Location> ApplySorting(IQueryable<Entities.Location> query, string sortField,
            SortOrder sortOrder)
        {
            // Fields are compared with each LocationSortFields title without regard to case. For
            // example, "name" with Desc orders by Name descending. Only Desc reverses the order,
            // and any other sortOrder sorts ascending.
            if (sortField.Equals(LocationSortFields.Id.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
                return sortOrder == SortOrder.Desc ? query.OrderByDescending(i => i.Id) : query.OrderBy(i => i.Id);

            if (sortField.Equals(LocationSortFields.Name.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
                return sortOrder == SortOrder.Desc ? query.OrderByDescending(i => i.Name) : query.OrderBy(i => i.Name);

            if (sortField.Equals(LocationSortFields.Address.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
                return sortOrder == SortOrder.Desc ? query.OrderByDescending(i => i.Address) : query.OrderBy(i => i.Address);

            if (sortField.Equals(LocationSortFields.CreatedOn.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
                return sortOrder == SortOrder.Desc ? query.OrderByDescending(i => i.CreatedOn) : query.OrderBy(i => i.CreatedOn);
            
            // An unknown field falls back to ascending name, so paging still runs over a defined
            // row order.
            return query.OrderBy(i => i.Name);
        }

        private IQueryable<Entities.Location> ApplyFilter(IQueryable<Entities.Location> query, LocationFilter filter)
        {
            if (!string.IsNullOrEmpty(filter.Name))
            {
                // Both sides are lower-cased, so a filter of "Dep" matches any name that contains
                // "dep" anywhere in it.
                query = query.Where(i => i.Name.ToLower().Contains(filter.Name.ToLower()));
            }

            if (!string.IsNullOrEmpty(filter.Address))
            {
                query = query.Where(i => i.Address.ToLower().Contains(filter.Address.ToLower()));
            }

            if (filter.ParentId.HasValue)
            {
                // A null ParentId counts as 0. A filter ParentId of 0 therefore selects locations
                // that have no parent, as well as any whose parent id is 0.
                query = query.Where(l => (l.ParentId ?? 0) == filter.ParentId.Value);
            }

            return query;
        }
        #endregion
    }
}
