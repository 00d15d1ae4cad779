using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Linq.Expressions;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Oracle.ManagedDataAccess.Client;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    /// <summary>
    /// Repository for role permissions on user interface items. It reads and updates permission
    /// rows and works out a user's effective permission per item from direct and group roles.
    /// Create and Delete are not supported.
    /// </summary>
    public class PermissionRepository : InitRepository, IPermissionRepository
    {
        #region Repository Constructors ...

        public PermissionRepository(Common.Utils.IApplicationContext appContext,
            IContextFactory contextFactory) : base(appContext, contextFactory)
        {
        }

        #endregion

        #region IBaseRepository Methods ...

        /// <summary>
        /// Retrieves all Permissions in the database
        /// </summary>
        /// <returns>Collection of PermissionModel Items</returns>
        public async Task<IEnumerable<PermissionModel>> GetAllAsync()
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var permissions = await dbContext.Permissions.Include(p => p.Role)
                                                             .Include(p => p.UserInterfaceItem)
                                                             .ToListAsync();

                // The projection is not materialized here. ToModel runs when the caller
                // enumerates, which is after the context has been disposed.
                return permissions.Select(p =>
                            {
                                return p.ToModel();
                            });
            }
        }

        /// <summary>
        /// Retrieves a single Permissions matching the passed in id, if not found the result will be null
        /// </summary>
        /// <param name="id">Key Value of the Permissions</param>
        /// <returns>PermissionModel with values, null if not found matching id</returns>
        public async Task<PermissionModel> GetByIdAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // FirstOrDefaultAsync yields null when no row has this id, and that null is passed
                // straight to ToModel.
                var permission = await dbContext.Permissions.Include(p => p.Role)
                                                            .Include(p => p.UserInterfaceItem)
                                                            .FirstOrDefaultAsync(p => p.Id == id);
                return permission.ToModel();
            }
        }

        /// <summary>
        /// Retrieves a collection of Permissions for a given Role
        /// </summary>
        /// <param name="roleId">Id of the Role</param>
        /// <returns>Collection of PermissionModel Items</returns>
        public async Task<IEnumerable<PermissionModel>> GetByRoleIdAsync(int roleId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var result = await dbContext.Permissions.Include(p => p.Role)
                                                        .Include(p => p.UserInterfaceItem)
                                                        .Where(p => p.RoleId == roleId)
                                                        .ToListAsync();

                return result.Select(p =>
                {
                    return p.ToModel();
                }).ToList();
            }
        }

        /// <summary>
        /// Retrieve a single Permission matching the unique key values
        /// </summary>
        /// <param name="roleId">Unique Role Id</param>
        /// <param name="uiItemId">Unique User Interface Item Id</param>
        /// <returns>Permission with values already filled in or null</returns>
        public async Task<PermissionModel> GetByUniqueKeyAsync(int roleId, int uiItemId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Role id and UI item id together identify at most one permission. If there is
                // none, null reaches ToModel.
                var permission = await dbContext.Permissions.Include(p => p.Role)
                                                            .Include(p => p.UserInterfaceItem)
                                                            .Where(p => p.RoleId == roleId
                                                            && p.UserInterfaceItemId == uiItemId)
                                                            .FirstOrDefaultAsync();

                return permission.ToModel();
            }
        }

        /// <summary>
        /// Performs an Update givent he passed in PermissionModel
        /// </summary>
        /// <param name="model">PermissionModel to be updated</param>
        /// <returns>Async Task</returns>
        public async Task Update(PermissionModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // FindAsync returns an already tracked entity if there is one, and queries the
                // database otherwise.
                var existingPermission = await dbContext.Permissions.FindAsync(model.Id);

                if (existingPermission != null)
                {
                    // Copies the model values onto the tracked entity, so SaveChangesAsync writes
                    // only the columns that changed.
                    PermissionConverter.PopulateEntity(model, existingPermission);
                    await dbContext.SaveChangesAsync();
                }
                else
                {
                    // An id with no matching row is reported as an exception, not ignored.
                    throw new System.Data.Entity.Core.ObjectNotFoundException(string.Format("No Permissions was found with the id: {0}", model.Id));
                }
            }
        }

        /// <summary>
        /// Performs a Create given the passed in PermissionModel
        /// </summary>
        /// <param name="model">PermissionModel to be created</param>
        /// <returns>PermissionModel with new Id, if the create was not successful then the id will be 0</returns>
        public Task<PermissionModel> Create(PermissionModel model)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Performs a Delete given the Id of the PermissionModel
        /// </summary>
        /// <param name="id">Id of the model to be deleted</param>
        /// <returns>Async Task</returns>
        public Task Delete(int id)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Recursive query that returns the named item and all of its descendants. The parameter
        /// prefix is ":" for Oracle and "@" otherwise, and it has to match how GetValuesAsync names
        /// the parameter. The root is at LVL 0 and children are only expanded while LVL &lt; 25, so
        /// at most 26 levels come back. A cycle in ParentId therefore stops instead of recursing
        /// without end. If no item has the given name, the result is empty.
        /// </summary>
        private string sqlRecursiveUIIChilds
        {
            get
            {
                return String.Format(@"
WITH T1 (UIIId, UIIParentId, UIIName, LVL) AS (
  SELECT UII.Id as UIIId, UII.ParentId AS UIIParentId, UII.Name AS UIIName, 0 FROM CIM_UserInterfaceItems UII
    WHERE UII.Name = {0}uiiName
  UNION ALL
  SELECT ch.Id, ch.ParentId, ch.Name, T1.LVL+1
  FROM CIM_UserInterfaceItems ch
    INNER JOIN T1 ON ch.ParentId = T1.UIIId
  WHERE T1.LVL < 25
)
SELECT T1.UIIName FROM T1
", ApplicationContext.ConnectionInfo.IsOracle ? ":" : "@");
            }
        }

        #endregion

        #region IPermissionRepository Implementation ...

        /// <summary>
        /// Gets the <see cref="PermissionValueModel"/> concrete values
        /// for a provided User Interface Item Name with respect to provide user Id
        /// </summary>
        /// <param name="uiName">The user interface item name</param>
        /// <param name="userId">The user Id</param>
        /// <returns>An enumerable collection of <see cref="PermissionValueModel"/></returns>
        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(string uiName,
                                                                            int userId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                object[] uiiParams;
                // Oracle parameters are named without a prefix and SqlClient parameters with "@".
                // Either way the name must match the placeholder built in sqlRecursiveUIIChilds.
                if (ApplicationContext.ConnectionInfo.IsOracle)
                    uiiParams = new object[]
                    {
                        new OracleParameter("uiiName", uiName)
                    };
                else
                    uiiParams = new object[]
                    {
                        new SqlParameter("@uiiName", uiName)
                    };

                // Runs synchronously and is materialized first, so the Contains below is
                // translated against a fixed list of names. An empty list matches no permission
                // values.
                var uiiNames = dbContext.Database.SqlQuery<string>(sqlRecursiveUIIChilds, uiiParams)
                                         .ToArray();

                // Keeps only permission values for the named item and its descendants, then
                // reduces them to the highest access per item.
                var analysisPermissions = await GetPermissionQueryByUserId(dbContext, userId)
                                          .Where(pv => uiiNames.Contains(pv.UserInterfaceItem.Name))
                                          .ToListAsync();
                return GetFilteredInterfaceItemPermissions(dbContext, analysisPermissions).Select(pv =>
                {
                    return pv.ToModel();
                }).ToList();
            }
        }

        /// <summary>
        /// Gets the <see cref="PermissionValueModel"/> concrete values for all the UI Names for
        /// a given Priletor user for a single request
        /// </summary>
        /// <param name="userId">The user Id</param>
        /// <returns>An enumerable collection of <see cref="PermissionValueModel"/></returns>
        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(int userId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var analysisPermissions = await GetPermissionQueryByUserId(dbContext, userId)
                                         .ToListAsync();
                return GetFilteredInterfaceItemPermissions(dbContext, analysisPermissions).Select(pv =>
                {
                    return pv.ToModel();
                }).ToList();
            }
        }

        /// <summary>
        /// Permission values for all the UI Items names supplied
        /// </summary>
        /// <param name="uiNames">Collection of user interface item names</param>
        /// <param name="userId">The user Id</param>
        /// <returns>An enumerable collection of <see cref="PermissionValueModel"/></returns>
        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(IEnumerable<string> uiNames,
                                                                            int userId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var analysisPermissions = await GetPermissionQueryByUserId(dbContext, userId)
                                          .Where(pv => uiNames.Contains(pv.UserInterfaceItem.Name))
                                          .ToListAsync();
                return GetFilteredInterfaceItemPermissions(dbContext, analysisPermissions).Select(pv =>
                {
                    return pv.ToModel();
                }).ToList();
            }
        }

        /// <summary>
        /// Gets the <see cref="PermissionValueModel"/> concrete values for a
        /// <seealso cref="UserInterfaceItemType"/> as respect to provided user Id
        /// </summary>
        /// <param name="type">The UI type</param>
        /// <param name="userId">The user Id</param>
        /// <returns>An enumerable collection of <see cref="PermissionValueModel"/></returns>
        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(UserInterfaceItemType type,
                                                                            int userId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Filters on the numeric value of the enum, so UserInterfaceItemType values must
                // match the type ids stored in the database.
                var analysisPermissions = await GetPermissionQueryByUserId(dbContext, userId)
                                          .Where(pv => pv.UserInterfaceItem.UserInterfaceItemTypeId == (int)type)
                                          .ToListAsync();
                return GetFilteredInterfaceItemPermissions(dbContext, analysisPermissions).Select(pv =>
                {
                    return pv.ToModel();
                }).ToList();
            }
        }

        /// <summary>
        /// Checks whether the user has any of the passed in UI items with the passed in permissions
        /// </summary>
        /// <param name="uiItems">Collection of UI names to check</param>
        /// <param name="userId">The user Id</param>
        /// <param name="minAccess">The min allowed access for the UI item (Read/Modify)</param>
        /// <returns>Async Task</returns>
        public async Task<bool> CheckPermissionsAsync(IEnumerable<string> uiItems, int userId,
                                                      AccessType minAccess)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var permissions = GetPermissionQueryByUserId(dbContext, userId);
                // Passes if any single active role grants at least minAccess on any of the named
                // items, so no highest-access reduction is needed. Default entries have a null
                // Permission, so in SQL their comparison is not true and they never satisfy the
                // check. An empty uiItems always gives false.
                return await permissions.AnyAsync(pv => uiItems.Contains(pv.UserInterfaceItem.Name)
                                                    && pv.Permission.AccessTypeId >= (int)minAccess);
            }
        }

        private IQueryable<PermissionValue> GetPermissionQueryByUserId(IPriletorDB dbContext,
                                                                      int userId)
        {
            // A user's roles are the ones assigned directly through UserRoles, plus the ones
            // granted to a group the user belongs to. Group membership is a Uresources row with
            // Urtype "OGRPMEMB", Unumber equal to the user id and Urvalue equal to the group name.
            // Only active roles count.
            var allUserRoles = dbContext.Roles.Where(r => r.UserRoles.Any(ur => ur.UserId == userId)
                                || dbContext.GroupRoles.Any(gr => gr.RoleId == r.Id
                                && dbContext.Uresources.Any(res => res.Urtype == Constants.UserResourceType_UserGroup
                                && res.Unumber == userId
                                && res.Urvalue == gr.GroupName)))
                                              .Where(x => x.IsActive == true);

            // When several of the user's roles grant the same item, that item appears once per
            // role here. GetFilteredInterfaceItemPermissions reduces these to one entry.
            var rolePermissions = dbContext.Permissions.Where(rp => allUserRoles.Any(r => r.Id == rp.RoleId));

            // Items that none of the user's roles mention are still returned, each with a null
            // Permission, so every UI item gets an entry.
            var allPermissionsWithDefaultUIItems = dbContext.UserInterfaceItems.Where(ui => !rolePermissions.Any(rp => rp.UserInterfaceItemId == ui.Id))
                .Select(ui => new PermissionValue { UserInterfaceItem = ui, Permission = null });

            var rolePermissionsAsPermissionValues = rolePermissions.Select(rp => new PermissionValue { UserInterfaceItem = rp.UserInterfaceItem, Permission = rp });

            // The two sets never share an item, because the default set excludes any item that has
            // a role permission.
            return allPermissionsWithDefaultUIItems.Union(rolePermissionsAsPermissionValues);
        }

        /// <summary>
        /// Builds one entry per UI item. Items with no role permission keep a null Permission.
        /// Otherwise the permission with the highest AccessTypeId wins: if one role gives 1 and
        /// another gives 2 for the same item, the 2 is kept. When ids are equal, the kept row is
        /// whichever comes first.
        /// </summary>
        private List<PermissionValue> GetFilteredInterfaceItemPermissions(IPriletorDB dbContext, List<PermissionValue> permissionValues)
        {
            var cleanUIItemPermissions = permissionValues.Where(p => p.Permission == null)
                .GroupBy(p => p.UserInterfaceItem,
                    (a, b) => new PermissionValue
                    {
                        UserInterfaceItem = a,
                        Permission = null
                    })
                .Concat(permissionValues.Where(p => p.Permission != null)
                    .GroupBy(p => p.UserInterfaceItem,
                        (a,b) => new { UserInterfaceItem = a, PermissionValue = b.OrderByDescending(c => c.Permission.AccessTypeId)
                        .FirstOrDefault() })
                    .Select(p => new PermissionValue
                    {
                        UserInterfaceItem = p.UserInterfaceItem,
                        Permission = p.PermissionValue.Permission
                    }))
                .ToList();

            // Only the sample and analysis entries get a tooltip, and each one costs its own
            // synchronous Sysmgrs query. The tooltip is set only when that item is among the
            // filtered results.
            var samplePermission = cleanUIItemPermissions.FirstOrDefault(x => x.UserInterfaceItem.Name == UserInterfaceItems.Samples.GetTitle());

            if (samplePermission != null)
            {
                var activeSampleOwnership = dbContext.Sysmgrs.Select(x => new { x.Sysmgrbval, x.Sysmgropt })
                            .FirstOrDefault(x => x.Sysmgropt == "SAMPLE_OWNERSHIP_ACTIVE");
                // A missing option row is treated the same as a value of 0, meaning the rules are
                // inactive.
                if (activeSampleOwnership == null || activeSampleOwnership.Sysmgrbval == 0)
                {
                    samplePermission.Tooltip = Common.I18n.Constants.OWNERSHIP_SAMPLE_INACTIVE;
                }
                else
                {
                    samplePermission.Tooltip = Common.I18n.Constants.OWNERSHIP_SAMPLE_ACTIVE;
                }
            }

            var analysisPermission = cleanUIItemPermissions.FirstOrDefault(x => x.UserInterfaceItem.Name == UserInterfaceItems.AnalysesDetails.GetTitle());

            if (analysisPermission != null)
            {
                var activeAnalysisOwnership = dbContext.Sysmgrs.Select(x => new { x.Sysmgrbval, x.Sysmgropt })
                            .FirstOrDefault(x => x.Sysmgropt == "ANALYSIS_OWNERSHIP_ACTIVE");
                // Same rule as for samples: if the option row is missing or its value is 0,
                // analysis ownership is reported as inactive.
                if (activeAnalysisOwnership == null || activeAnalysisOwnership.Sysmgrbval == 0)
                {
                    analysisPermission.Tooltip = Common.I18n.Constants.OWNERSHIP_ANALYSIS_INACTIVE;
                }
                else
                {
                    analysisPermission.Tooltip = Common.I18n.Constants.OWNERSHIP_ANALYSIS_ACTIVE;
                }
            }

            return cleanUIItemPermissions;
        }

        #endregion
    }
}
