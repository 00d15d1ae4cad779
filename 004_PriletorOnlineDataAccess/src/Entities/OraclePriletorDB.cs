/*
 * Entity Framework 6 context for the tables listed below, which shifts public DateTime and
 * DateTime? properties between UTC and a per-database offset in minutes. The offset comes from
 * TimeZoneInfoStore, looked up under the current principal's "database" claim. When a row is
 * loaded, ObjectMaterialized converts its times to UTC and marks the entity Unchanged. When
 * saving, the SavingChanges handler moves Added and Modified entities to database time and records
 * them, and the SaveChanges overrides move those entities back in a finally block. The IPriletorDB
 * members only forward to the DbContext base.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class OraclePriletorDB : DbContext, IPriletorDB
    {
        /// <summary>
        /// Each set declared here has a matching configuration class registered in OnModelCreating;
        /// a new entity needs both.
        /// </summary>
        public DbSet<AggrACode> AggrACodes { get; set; }
        public DbSet<AggrSampleADept> AggrSampleADepts { get; set; }
        public DbSet<CollectionGroup> CollectionGroups { get; set; }
        public DbSet<CollectionGroupSample> CollectionGroupSamples { get; set; }
        public DbSet<CustomView> CustomViews { get; set; }
        public DbSet<Dashboard> Dashboards { get; set; }
        public DbSet<Department> Departments { get; set; }
        public DbSet<DepartmentGroup> DepartmentGroups { get; set; }
        public DbSet<DeptResultEntryTpl> DeptResultEntryTpls { get; set; }
        public DbSet<DocumentType> DocumentTypes { get; set; }
        public DbSet<EventLog> EventLogs { get; set; }
        public DbSet<Field> Fields { get; set; }
        public DbSet<GroupResultEntryTemplate> GroupResultEntryTemplates { get; set; }
        public DbSet<GroupRole> GroupRoles { get; set; }
        public DbSet<Inventory> Inventories { get; set; }
        public DbSet<InventoriesUpload> InventoriesUploads { get; set; }
        public DbSet<LastViewedObject> LastViewedObjects { get; set; }
        public DbSet<Location> Locations { get; set; }
        public DbSet<LocationCode> LocationCodes { get; set; }
        public DbSet<LocationCodeGroup> LocationCodeGroups { get; set; }
        public DbSet<LocationStorageRule> LocationStorageRules { get; set; }
        public DbSet<LocationUpload> LocationUploads { get; set; }
        public DbSet<MixTemplComp> MixTemplComps { get; set; }
        public DbSet<MixtureComponent> MixtureComponents { get; set; }
        public DbSet<MixtureTemplate> MixtureTemplates { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<NotificationType> NotificationTypes { get; set; }
        public DbSet<Ogroup> Ogroups { get; set; }
        public DbSet<Packaging> Packagings { get; set; }
        public DbSet<Page> Pages { get; set; }
        public DbSet<PageField> PageFields { get; set; }
        public DbSet<Permission> Permissions { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductDocument> ProductDocuments { get; set; }
        public DbSet<ProductImage> ProductImages { get; set; }
        public DbSet<ProductSafetyType> ProductSafetyTypes { get; set; }
        public DbSet<ProductStorageRule> ProductStorageRules { get; set; }
        public DbSet<ProductWarningType> ProductWarningTypes { get; set; }
        public DbSet<ResultEntryTplExt> ResultEntryTplExts { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<SafetyType> SafetyTypes { get; set; }
        public DbSet<Sample> Samples { get; set; }
        public DbSet<SampleImage> SampleImages { get; set; }
        public DbSet<SampleLog> SampleLogs { get; set; }
        public DbSet<SaRecord> SaRecords { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<StorageRule> StorageRules { get; set; }
        public DbSet<Supplier> Suppliers { get; set; }
        public DbSet<Sysmgr> Sysmgrs { get; set; }
        public DbSet<TopViewedObject> TopViewedObjects { get; set; }
        public DbSet<Unit> Units { get; set; }
        public DbSet<Upload> Uploads { get; set; }
        public DbSet<UploadType> UploadTypes { get; set; }
        public DbSet<Uresource> Uresources { get; set; }
        public DbSet<UserExtension> UserExtensions { get; set; }
        public DbSet<UserField> UserFields { get; set; }
        public DbSet<UserGroup> UserGroups { get; set; }
        public DbSet<Userhead> Userheads { get; set; }
        public DbSet<UserInterfaceItem> UserInterfaceItems { get; set; }
        public DbSet<UserPageField> UserPageFields { get; set; }
        public DbSet<UserPageFilter> UserPageFilters { get; set; }
        public DbSet<UserResultEntryTemplate> UserResultEntryTemplates { get; set; }
        public DbSet<UserRole> UserRoles { get; set; }
        public DbSet<Vendor> Vendors { get; set; }
        public DbSet<VendorProduct> VendorProducts { get; set; }
        public DbSet<VendorProductsUpload> VendorProductsUploads { get; set; }
        public DbSet<ViewTemplate> ViewTemplates { get; set; }
        public DbSet<ViewTemplateAccessRight> ViewTemplateAccessRights { get; set; }
        public DbSet<ViewTemplateADept> ViewTemplateADepts { get; set; }
        public DbSet<ViewTemplateAnalysesCode> ViewTemplateAnalysesCodes { get; set; }
        public DbSet<ViewTemplateLocOwner> ViewTemplateLocOwners { get; set; }
        public DbSet<ViewTemplateLocCode> ViewTemplateLocCodes { get; set; }
        public DbSet<ViewTemplatePageField> ViewTemplatePageFields { get; set; }
        public DbSet<WarningType> WarningTypes { get; set; }

        /// <summary>
        /// Entities whose times were moved to database time by the current save. The list is
        /// cleared when a save starts and again after RestoreUtcTimes, so it only spans one
        /// SaveChanges call on this instance.
        /// </summary>
        private readonly List<object> shiftedEntities = new List<object>();

        /// <summary>
        /// Passing null turns off database initialization for this context type, so EF never
        /// creates or checks the schema on first use.
        /// </summary>
        static OraclePriletorDB()
        {
            Database.SetInitializer<OraclePriletorDB>(null);
        }

        /// <summary>
        /// Every constructor ends with InitializePartial, so the time-shift handlers are attached
        /// whichever overload builds the context.
        /// </summary>
        public OraclePriletorDB()
            : base("Name=")
        {
            this.InitializePartial();
        }

        public OraclePriletorDB(string connectionString)
            : base(connectionString)
        {
            this.InitializePartial();
        }

        public OraclePriletorDB(string connectionString, DbCompiledModel model)
            : base(connectionString, model)
        {
            this.InitializePartial();
        }

        /// <summary>
        /// When contextOwnsConnection is true, disposing the context also disposes the supplied
        /// connection.
        /// </summary>
        public OraclePriletorDB(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            this.InitializePartial();
        }

        public OraclePriletorDB(DbConnection existingConnection, DbCompiledModel model, bool contextOwnsConnection)
            : base(existingConnection, model, contextOwnsConnection)
        {
            this.InitializePartial();
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The SavingChanges event fires inside base.SaveChanges and shifts times to database time.
        /// The finally block shifts them back whether the save succeeds or throws. With an offset
        /// of 120, a value of 10:00 is written as 12:00, and the entity holds 10:00 (Utc kind)
        /// again afterwards.
        /// </summary>
        public override int SaveChanges()
        {
            try { return base.SaveChanges(); }
            finally { RestoreUtcTimes(); }
        }

        /// <summary>
        /// Same pattern as SaveChanges. The restore runs once the awaited save completes, faults or
        /// is cancelled.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            try { return await base.SaveChangesAsync(cancellationToken); }
            finally { RestoreUtcTimes(); }
        }

        /// <summary>
        /// Reverses the shift made during SavingChanges by running ToUtcTime over each recorded
        /// entity's DateTime and DateTime? properties. It then empties the list so the next save
        /// starts fresh.
        /// </summary>
        private void RestoreUtcTimes()
        {
            foreach (var entity in shiftedEntities)
            {
                var entry = Entry(entity);
                // The state is read before the properties are rewritten. After a successful save
                // it is normally Unchanged; after a failed save it can still be Added or Modified.
                var state = entry.State;
                entity.GetType().GetProperties().Where(property => property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                    .ToList()
                    .ForEach(property => ToUtcTime(property, entity));
                // Rewriting the values can make the change tracker see edits. An entry that was
                // Unchanged is therefore set to Unchanged again, while other states are left as
                // they were.
                if (state == EntityState.Unchanged)
                    entry.State = EntityState.Unchanged;
            }
            shiftedEntities.Clear();
        }

        /// <summary>
        /// Reports whether a SqlParameter carries a database null. SqlValue is checked first as a
        /// System.Data.SqlTypes INullable, such as SqlInt32.Null. Otherwise the parameter counts as
        /// null when SqlValue is a CLR null or DBNull.Value.
        /// </summary>
        public bool IsSqlParameterNull(SqlParameter param)
        {
            var sqlValue = param.SqlValue;
            var nullable = sqlValue as INullable;
            if (nullable != null)
                return nullable.IsNull;
            return (sqlValue == null) || (sqlValue == DBNull.Value);
        }

        /// <summary>
        /// EF6 normally builds and caches the model once per context type, so this runs on first
        /// use rather than per instance.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The default schema is set before any configuration is added, so tables mapped
            // without their own schema get this one.
            modelBuilder.HasDefaultSchema(string.Empty);
            // A single resolver instance is shared by every configuration class added below.
            INameResolver service = new OracleNameResolver();
            base.OnModelCreating(modelBuilder);
            modelBuilder.Configurations.Add(new AggrACodeConfiguration(service));
            modelBuilder.Configurations.Add(new AggrSampleADeptConfiguration(service));
            modelBuilder.Configurations.Add(new CollectionGroupConfiguration(service));
            modelBuilder.Configurations.Add(new CollectionGroupSampleConfiguration(service));
            modelBuilder.Configurations.Add(new CustomViewConfiguration(service));
            modelBuilder.Configurations.Add(new DashboardConfiguration(service));
            modelBuilder.Configurations.Add(new DepartmentConfiguration(service));
            modelBuilder.Configurations.Add(new DepartmentGroupConfiguration(service));
            modelBuilder.Configurations.Add(new DeptResultEntryTplConfiguration(service));
            modelBuilder.Configurations.Add(new DocumentTypeConfiguration(service));
            modelBuilder.Configurations.Add(new EventLogConfiguration(service));
            modelBuilder.Configurations.Add(new FieldConfiguration(service));
            modelBuilder.Configurations.Add(new GroupResultEntryTemplateConfiguration(service));
            modelBuilder.Configurations.Add(new GroupRoleConfiguration(service));
            modelBuilder.Configurations.Add(new InventoriesUploadConfiguration(service));
            modelBuilder.Configurations.Add(new InventoryConfiguration(service));
            modelBuilder.Configurations.Add(new LastViewedObjectConfiguration(service));
            modelBuilder.Configurations.Add(new LocationConfiguration(service));
            modelBuilder.Configurations.Add(new LocationCodeConfiguration(service));
            modelBuilder.Configurations.Add(new LocationCodeGroupConfiguration(service));
            modelBuilder.Configurations.Add(new LocationStorageRuleConfiguration(service));
            modelBuilder.Configurations.Add(new LocationUploadConfiguration(service));
            modelBuilder.Configurations.Add(new MixTemplCompConfiguration(service));
            modelBuilder.Configurations.Add(new MixtureComponentConfiguration(service));
            modelBuilder.Configurations.Add(new MixtureTemplateConfiguration(service));
            modelBuilder.Configurations.Add(new NotificationConfiguration(service));
            modelBuilder.Configurations.Add(new NotificationTypeConfiguration(service));
            modelBuilder.Configurations.Add(new OgroupConfiguration(service));
            modelBuilder.Configurations.Add(new PackagingConfiguration(service));
            modelBuilder.Configurations.Add(new PageConfiguration(service));
            modelBuilder.Configurations.Add(new PageFieldConfiguration(service));
            modelBuilder.Configurations.Add(new PermissionConfiguration(service));
            modelBuilder.Configurations.Add(new ProductConfiguration(service));
            modelBuilder.Configurations.Add(new ProductDocumentConfiguration(service));
            modelBuilder.Configurations.Add(new ProductImageConfiguration(service));
            modelBuilder.Configurations.Add(new ProductSafetyTypeConfiguration(service));
            modelBuilder.Configurations.Add(new ProductStorageRuleConfiguration(service));
            modelBuilder.Configurations.Add(new ProductWarningTypeConfiguration(service));
            modelBuilder.Configurations.Add(new ResultEntryTplExtConfiguration(service));
            modelBuilder.Configurations.Add(new RoleConfiguration(service));
            modelBuilder.Configurations.Add(new SafetyTypeConfiguration(service));
            modelBuilder.Configurations.Add(new SampleConfiguration(service));
            modelBuilder.Configurations.Add(new SampleImageConfiguration(service));
            modelBuilder.Configurations.Add(new SampleLogConfiguration(service));
            modelBuilder.Configurations.Add(new SaRecordConfiguration(service));
            modelBuilder.Configurations.Add(new SettingConfiguration(service));
            modelBuilder.Configurations.Add(new StorageRuleConfiguration(service));
            modelBuilder.Configurations.Add(new SupplierConfiguration(service));
            modelBuilder.Configurations.Add(new SysmgrConfiguration(service));
            modelBuilder.Configurations.Add(new TopViewedObjectConfiguration(service));
            modelBuilder.Configurations.Add(new UnitConfiguration(service));
            modelBuilder.Configurations.Add(new UploadConfiguration(service));
            modelBuilder.Configurations.Add(new UploadTypeConfiguration(service));
            modelBuilder.Configurations.Add(new UresourceConfiguration(service));
            modelBuilder.Configurations.Add(new UserExtensionConfiguration(service));
            modelBuilder.Configurations.Add(new UserFieldConfiguration(service));
            modelBuilder.Configurations.Add(new UserGroupConfiguration(service));
            modelBuilder.Configurations.Add(new UserheadConfiguration(service));
            modelBuilder.Configurations.Add(new UserInterfaceItemConfiguration(service));
            modelBuilder.Configurations.Add(new UserPageFieldConfiguration(service));
            modelBuilder.Configurations.Add(new UserPageFilterConfiguration(service));
            modelBuilder.Configurations.Add(new UserResultEntryTemplateConfiguration(service));
            modelBuilder.Configurations.Add(new UserRoleConfiguration(service));
            modelBuilder.Configurations.Add(new VendorConfiguration(service));
            modelBuilder.Configurations.Add(new VendorProductConfiguration(service));
            modelBuilder.Configurations.Add(new VendorProductsUploadConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplateConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplateAccessRightConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplateADeptConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplateAnalysesCodeConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplateLocOwnerConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplateLocCodeConfiguration(service));
            modelBuilder.Configurations.Add(new ViewTemplatePageFieldConfiguration(service));
            modelBuilder.Configurations.Add(new WarningTypeConfiguration(service));
        }
        
        /// <summary>
        /// Hooks the underlying ObjectContext events: materialization converts loaded times to UTC,
        /// and SavingChanges converts pending times to database time.
        /// </summary>
        private void InitializePartial()
        {
            ((IObjectContextAdapter)this).ObjectContext.ObjectMaterialized += this.ObjectMaterialized;
            ((IObjectContextAdapter)this).ObjectContext.SavingChanges += this.ObjectContext_SavingChanges;
        }

        /// <summary>
        /// Runs inside base.SaveChanges before commands are sent. Each Added or Modified entity has
        /// its DateTime values shifted and is recorded so RestoreUtcTimes can undo the shift
        /// afterwards.
        /// </summary>
        private void ObjectContext_SavingChanges(object sender, EventArgs e)
        {
            // Drops anything left from an earlier save, so only this save's entities are restored.
            shiftedEntities.Clear();
            // Deleted and Unchanged entries are skipped, so their times are neither shifted nor
            // restored.
            foreach (var entry in ((ObjectContext)sender).ObjectStateManager.GetObjectStateEntries(EntityState.Added | EntityState.Modified))
            {
                // Both DateTime and DateTime? public properties are rewritten in place on the
                // tracked entity; SaveChanges turns them back to UTC once the save ends.
                entry.Entity.GetType().GetProperties().Where(property => property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                    .ToList()
                    .ForEach(property => ToDatabaseTime(property, entry.Entity));
                // Only added after all its properties have been converted; RestoreUtcTimes relies
                // on this list to find what to shift back.
                shiftedEntities.Add(entry.Entity);
            }
        }

        /// <summary>
        /// Fires for each entity read from the database, converting its stored database-time values
        /// to UTC.
        /// </summary>
        private void ObjectMaterialized(object sender, ObjectMaterializedEventArgs e)
        {
            var properties = e.Entity.GetType().GetProperties().Where(property => property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?)).ToList();

            if (properties.Any())
            {
                properties.ForEach(property => ToUtcTime(property, e.Entity));

                // Rewriting the properties after load could look like user edits. Setting the
                // entry to Unchanged keeps a freshly loaded entity from being saved as modified.
                // Entities with no date properties skip both steps.
                Entry(e.Entity).State = EntityState.Unchanged;
            }
        }

        /// <summary>
        /// Converts one property from database time to UTC: kind is set to Utc and the offset in
        /// minutes is subtracted. With an offset of 120, 12:00 becomes 10:00 Utc, and an offset of
        /// -300 turns 07:00 into 12:00 Utc. Values not strictly between MinValidDate and
        /// MaxValidDate are not shifted.
        /// </summary>
        private void ToUtcTime(PropertyInfo property, object value)
        {
            var propertyValue = property.GetValue(value, null);
            
            // Requires Thread.CurrentPrincipal to be a ClaimsPrincipal; the direct cast throws
            // otherwise. A missing "database" claim is looked up under an empty name. A name
            // absent from the store throws BaseLabworkException, which aborts the load or save in
            // progress.
            var databaseName = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;
            if (!TimeZoneInfoStore.Instance.Databases.ContainsKey(databaseName))
                throw new BaseLabworkException("Timezones failed. Database not found.");
            
            // Both bounds are exclusive. A non-nullable value outside them fails this branch,
            // fails the nullable test and reaches the plain return, so it stays untouched.
            if (property.PropertyType == typeof(DateTime) &&
                (DateTime) propertyValue > ConfigurationConstants.MinValidDate &&
                (DateTime) propertyValue < ConfigurationConstants.MaxValidDate)
            {
                // SpecifyKind only relabels the value without moving it; the subtraction does the
                // actual shift.
                propertyValue = DateTime.SpecifyKind((DateTime) propertyValue, DateTimeKind.Utc).AddMinutes(-1 * TimeZoneInfoStore.Instance.Databases[databaseName]);
            }
            else if (property.PropertyType == typeof(DateTime?))
            {
                var date = (DateTime?) propertyValue;
                // A null DateTime? returns before SetValue, so nulls pass through unchanged.
                if (date == null)
                    return;
                
                // An out-of-range nullable value keeps its original value and kind, yet is still
                // written back by the SetValue below.
                if (date > ConfigurationConstants.MinValidDate &&
                    date < ConfigurationConstants.MaxValidDate)
                    propertyValue = DateTime.SpecifyKind(date.Value, DateTimeKind.Utc).AddMinutes(-1 * TimeZoneInfoStore.Instance.Databases[databaseName]);
            }
            else return;

            // Writes through reflection, so the property needs a public setter or SetValue throws.
            property.SetValue(value, propertyValue, null);
        }

        /// <summary>
        /// Converts one property from UTC to database time by adding the offset in minutes; it is
        /// the inverse of ToUtcTime. With an offset of 120, 10:00 becomes 12:00. Database lookup,
        /// range bounds and null handling match ToUtcTime.
        /// </summary>
        private void ToDatabaseTime(PropertyInfo property, object value)
        {
            var propertyValue = property.GetValue(value, null);
            
            var databaseName = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;
            if (!TimeZoneInfoStore.Instance.Databases.ContainsKey(databaseName))
                throw new BaseLabworkException("Timezones failed. Database not found.");
            
            if (property.PropertyType == typeof(DateTime) &&
                (DateTime) propertyValue > ConfigurationConstants.MinValidDate &&
                (DateTime) propertyValue < ConfigurationConstants.MaxValidDate)
            {
                // AddMinutes keeps the existing Kind, so a value marked Utc stays marked Utc while
                // holding database time until RestoreUtcTimes runs.
                propertyValue = ((DateTime) propertyValue).AddMinutes(TimeZoneInfoStore.Instance.Databases[databaseName]);
            }
            else if (property.PropertyType == typeof(DateTime?))
            {
                var date = (DateTime?) propertyValue;
                if (date == null)
                    return;
                
                if (date > ConfigurationConstants.MinValidDate &&
                    date < ConfigurationConstants.MaxValidDate)
                    propertyValue = date.Value.AddMinutes(TimeZoneInfoStore.Instance.Databases[databaseName]);
            }
            else return;

            property.SetValue(value, propertyValue, null);
        }

        #region IPriletorDB
        /// <summary>
        /// Explicit interface members forward to DbContext so callers can use the context through
        /// IPriletorDB.
        /// </summary>
        DbChangeTracker IPriletorDB.ChangeTracker { get { return base.ChangeTracker;}}
        
        DbContextConfiguration IPriletorDB.Configuration { get { return base.Configuration;}}
        
        Database IPriletorDB.Database { get { return base.Database;}}
        
        /// <summary>
        /// Both Entry overloads return the DbContext entry, so state changes made through the
        /// interface act on this context's tracker.
        /// </summary>
        DbEntityEntry<TEntity> IPriletorDB.Entry<TEntity>(TEntity entity)
        {
            return base.Entry<TEntity>(entity);
        }
        
        DbEntityEntry IPriletorDB.Entry(object entity)
        {
            return base.Entry(entity);
        }
        
        /// <summary>
        /// Runs DbContext validation over tracked entities without saving; the time shift only
        /// happens inside SaveChanges, so values seen here are still UTC.
        /// </summary>
        IEnumerable<DbEntityValidationResult> IPriletorDB.GetValidationErrors()
        {
            return base.GetValidationErrors();        
        }
        #endregion
    }
}
