/*
 * Reads view templates, together with their access rights, analysis codes, departments, location
 * data and page fields, through Entity Framework for the user and connection held by the
 * application context. GetAccessibleAsync returns the non-default templates the user can see,
 * optionally only those changed after a timestamp, and falls back to default templates when a full
 * load finds none. GetByIdAsync loads one template with the same related data in a context it
 * opens and disposes itself.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    /// <see cref="IViewTemplateReporitory"/>
    public class ViewTemplateReporitory : BaseRepository<ViewTemplate>, IViewTemplateReporitory
    {
        private readonly IContextFactory _contextFactory;
        private readonly IApplicationContext _applicationContext;

        public ViewTemplateReporitory(
            IContextFactory contextFactory,
            IApplicationContext applicationContext)
            : base(contextFactory, applicationContext)
        {
            _contextFactory = contextFactory;
            _applicationContext = applicationContext;
        }

        /// <see cref="IViewTemplateReporitory.GetAccessibleAsync(DateTime?)"/>
        public async Task<IEnumerable<ViewTemplate>> GetAccessibleAsync(DateTime? modified)
        {
            // The user's group names are loaded into a list first, so that the template query can
            // use Contains on them.
            List<string> userGroups = await GetContext(false).UserGroups
                .Where(ug => ug.UserId == _applicationContext.UserId)
                .Select(ug => ug.GroupName)
                .ToListAsync();

            // This query is only built here and not run, so it can be reused for both the filtered
            // lookup and the default fallback.
            IQueryable<ViewTemplate> viewTemplates = GetContext(false).ViewTemplates
                .Include(vt => vt.ViewTemplateAccessRights)
                .Include(vt => vt.ViewTemplateAnalysesCodes)
                .Include(vt => vt.ViewTemplateADepts)
                .Include(vt => vt.ViewTemplateLocCodes)
                .Include(vt => vt.ViewTemplateLocOwners)
                .Include(vt => vt.ViewTemplatePageFields.Select(x => x.PageField.Field))
                .Include(vt => vt.ViewTemplatePageFields.Select(x => x.PageField.Page));

            // A template is visible when it is open to everyone or when any of its access rights
            // names one of the user's groups. Default templates are left out here.
            IQueryable<ViewTemplate> selectQuery = viewTemplates.Where(vt =>
                    vt.EveryoneAccess || vt.ViewTemplateAccessRights.Any(x => userGroups.Contains(x.GroupName)))
                .Where(vt => vt.IsDefault != true);

            if (modified != null)
            {
                // A template counts as changed when the template itself, or any of its access
                // rights, analysis codes, departments or page fields, was created or updated after
                // the given time.
                selectQuery = selectQuery.Where(vt =>
                    vt.CreatedOn > modified || vt.UpdatedOn > modified ||
                    vt.ViewTemplateAccessRights.Any(ar => ar.CreatedOn > modified || ar.UpdatedOn > modified) ||
                    vt.ViewTemplateAnalysesCodes.Any(ac => ac.CreatedOn > modified || ac.UpdatedOn > modified) ||
                    vt.ViewTemplateADepts.Any(ad => ad.CreatedOn > modified || ad.UpdatedOn > modified) ||
                    vt.ViewTemplatePageFields.Any(pf => pf.CreatedOn > modified || pf.UpdatedOn > modified));
            }

            List<ViewTemplate> results = await selectQuery.ToListAsync();
            // Example: with no timestamp and no accessible non-default templates, the default
            // templates are returned. With a timestamp, an empty list means nothing changed and is
            // returned as is.
            if (results.Count > 0 || modified != null)
            {
                return results;
            }

            // Default templates are returned without the group access check.
            return await viewTemplates.Where(vt => vt.IsDefault == true).ToListAsync();
        }

        /// <see cref="IViewTemplateReporitory.GetByIdAsync(int)"/>
        public async Task<ViewTemplate> GetByIdAsync(int id)
        {
            // The context is disposed once the query finishes, so every related collection the
            // caller needs must be loaded by the includes below.
            using (IPriletorDB context = _contextFactory.GetContext(_applicationContext.ConnectionInfo))
            {
                // Returns null when no template has the given id.
                return await context.ViewTemplates
                    .Include(vt => vt.ViewTemplateAccessRights)
                    .Include(vt => vt.ViewTemplateAnalysesCodes)
                    .Include(vt => vt.ViewTemplateADepts)
                    .Include(vt => vt.ViewTemplatePageFields)
                    .Include(vt => vt.ViewTemplateLocCodes)
                    .Include(vt => vt.ViewTemplateLocOwners)
                    .Include(vt => vt.ViewTemplatePageFields.Select(x => x.PageField.Field))
                    .Include(vt => vt.ViewTemplatePageFields.Select(x => x.PageField.Page))
                    .FirstOrDefaultAsync(vt => vt.Id == id);
            }
        }
    }
}
