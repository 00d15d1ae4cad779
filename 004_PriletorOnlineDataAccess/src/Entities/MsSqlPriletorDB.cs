/*
 * Maps the application schema through Entity Framework and keeps every DateTime property in UTC in
 * memory, while the database holds it shifted by a per-database offset in minutes. Each
 * constructor hooks two ObjectContext events. When an entity is loaded, its dates are moved from
 * database time to UTC. When changes are saved, the dates of every added or modified entity are
 * moved to database time and the entity is remembered in a shared list. The SaveChanges overrides
 * then move the remembered entities back to UTC in a finally block, so each save runs as shift,
 * write, restore. The offset is looked up by the database name held in the current thread
 * principal's "database" claim.
 */
using Priletor.Online.Common;
using DBConnection = Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// This is the Entity Framework context for the whole schema and is exposed through
    /// IPriletorDB. It shifts every DateTime value between database time when stored and UTC when
    /// loaded.
    /// </summary>
    public class MsSqlPriletorDB : DbContext, IPriletorDB
    {

        #region Properties
        
        /// <summary>
        /// The trailing comments give table names, but the mapping itself is set up in
        /// OnModelCreating. A new set needs a matching configuration there as well.
        /// </summary>
        public DbSet<AggrACode> AggrACodes { get; set; } // Aggr_ACode
        public DbSet<AggrSampleADept> AggrSampleADepts { get; set; } // Aggr_Sample_ADept
        public DbSet<CollectionGroup> CollectionGroups { get; set; } // Collection_Group
        public DbSet<CollectionGroupSample> CollectionGroupSamples { get; set; } // Collection_Group_Sample
        public DbSet<CustomView> CustomViews { get; set; } // Custom_Views
        public DbSet<Dashboard> Dashboards { get; set; } // Dashboards
        public DbSet<Department> Departments { get; set; } // Department
        public DbSet<DepartmentGroup> DepartmentGroups { get; set; } // Department_Group
        public DbSet<DeptResultEntryTpl> DeptResultEntryTpls { get; set; } // Dept_Result_Entry_Tpl
        public DbSet<DocumentType> DocumentTypes { get; set; } // Document_Type
        public DbSet<EventLog> EventLogs { get; set; } // Event_Log
        public DbSet<Field> Fields { get; set; } // Fields
        public DbSet<GroupResultEntryTemplate> GroupResultEntryTemplates { get; set; } // Group_Result_Entry_Template
        public DbSet<GroupRole> GroupRoles { get; set; } // Group_Role
        public DbSet<InventoriesUpload> InventoriesUploads { get; set; } // Inventories_Upload
        public DbSet<Inventory> Inventories { get; set; } // Inventory
        public DbSet<LastViewedObject> LastViewedObjects { get; set; } // Last_Viewed_Objects
        public DbSet<Location> Locations { get; set; } // Location
        public DbSet<LocationCode> LocationCodes { get; set; } // Location_Code
        public DbSet<LocationCodeGroup> LocationCodeGroups { get; set; } // Location_Code_Group
        public DbSet<LocationStorageRule> LocationStorageRules { get; set; } // Location_StorageRule
        public DbSet<LocationUpload> LocationUploads { get; set; } // Locations_Upload
        public DbSet<MixTemplComp> MixTemplComps { get; set; } // Mix_Templ_Comp
        public DbSet<MixtureComponent> MixtureComponents { get; set; } // Mixture_Component
        public DbSet<MixtureTemplate> MixtureTemplates { get; set; } // Mixture_Template
        public DbSet<Notification> Notifications { get; set; } // Notifications
        public DbSet<NotificationType> NotificationTypes { get; set; } // Notification_Type
        public DbSet<Ogroup> Ogroups { get; set; } // OGroup
        public DbSet<Packaging> Packagings { get; set; } // Packaging
        public DbSet<Page> Pages { get; set; } // Pages
        public DbSet<PageField> PageFields { get; set; } // Page_Field
        public DbSet<Permission> Permissions { get; set; } // Permission
        public DbSet<Product> Products { get; set; } // Products
        public DbSet<ProductDocument> ProductDocuments { get; set; } // Product_Documents
        public DbSet<ProductImage> ProductImages { get; set; } // Product_Images
        public DbSet<ProductSafetyType> ProductSafetyTypes { get; set; } // Product_Safety_Type
        public DbSet<ProductStorageRule> ProductStorageRules { get; set; } // Product_StorageRule
        public DbSet<ProductWarningType> ProductWarningTypes { get; set; } // Product_Warning_Type
        public DbSet<ResultEntryTplExt> ResultEntryTplExts { get; set; } // Result_Entry_Tpl_Ext
        public DbSet<Role> Roles { get; set; } // Role
        public DbSet<SafetyType> SafetyTypes { get; set; } // Safety_Type
        public DbSet<Sample> Samples { get; set; } // Sample
        public DbSet<SampleImage> SampleImages { get; set; } // Sample_Images
        public DbSet<SampleLog> SampleLogs { get; set; } // Sample_Log
        public DbSet<SaRecord> SaRecords { get; set; } // SA_Record
        public DbSet<Setting> Settings { get; set; } // Settings
        public DbSet<StorageRule> StorageRules { get; set; } // StorageRule
        public DbSet<Supplier> Suppliers { get; set; } // Supplier
        public DbSet<Sysmgr> Sysmgrs { get; set; } // SYSMGR
        public DbSet<TopViewedObject> TopViewedObjects { get; set; } // Top_Viewed_Objects
        public DbSet<Unit> Units { get; set; } // Unit
        public DbSet<Upload> Uploads { get; set; } // Upload
        public DbSet<UploadType> UploadTypes { get; set; } // Upload_Type
        public DbSet<Uresource> Uresources { get; set; } // URESOURCE
        public DbSet<UserExtension> UserExtensions { get; set; } // User_Extension
        public DbSet<UserField> UserFields { get; set; } // User_Field
        public DbSet<UserGroup> UserGroups { get; set; } // User_Group
        public DbSet<Userhead> Userheads { get; set; } // USERHEAD
        public DbSet<UserInterfaceItem> UserInterfaceItems { get; set; } // User_Interface_Item
        public DbSet<UserPageField> UserPageFields { get; set; } // User_Page_Field
        public DbSet<UserPageFilter> UserPageFilters { get; set; } // User_Page_Filter
        public DbSet<UserResultEntryTemplate> UserResultEntryTemplates { get; set; } // User_Result_Entry_Template
        public DbSet<UserRole> UserRoles { get; set; } // User_Role
        public DbSet<Vendor> Vendors { get; set; } // Vendor
        public DbSet<VendorProduct> VendorProducts { get; set; } // Vendor_Product
        public DbSet<VendorProductsUpload> VendorProductsUploads { get; set; } // Vendor_Products_Upload
        public DbSet<ViewTemplate> ViewTemplates { get; set; } // View_Template
        public DbSet<ViewTemplateAccessRight> ViewTemplateAccessRights { get; set; } // View_Template_Access_Right
        public DbSet<ViewTemplateADept> ViewTemplateADepts { get; set; } // View_Template_ADept
        public DbSet<ViewTemplateAnalysesCode> ViewTemplateAnalysesCodes { get; set; } // View_Template_Analyses_Code
        public DbSet<ViewTemplateLocOwner> ViewTemplateLocOwners { get; set; } // View_Template_Loc_Owner
        public DbSet<ViewTemplateLocCode> ViewTemplateLocCodes { get; set; } // View_Template_Location_Code
        public DbSet<ViewTemplatePageField> ViewTemplatePageFields { get; set; } // View_Template_Page_Field
        public DbSet<WarningType> WarningTypes { get; set; } // Warning_Type
        #endregion

        /// <summary>
        /// Holds the entities whose dates were moved to database time by the current save. It is
        /// filled by ObjectContext_SavingChanges and emptied by RestoreUtcTimes, so it is non-empty
        /// only while a save is in progress or right after one.
        /// </summary>
        private readonly List<object> shiftedEntities = new List<object>();

        /// <summary>
        /// Passing null means Entity Framework neither creates nor checks the database schema on
        /// first use. The configured mapping must therefore match an existing database.
        /// </summary>
        static MsSqlPriletorDB()
        {
            //We do not use an initializer
            Database.SetInitializer<MsSqlPriletorDB>(null);
        }

        /// <summary>
        /// "Name=" makes Entity Framework read the connection string named Priletor from the
        /// application config. It fails if that entry is missing and does not fall back to a
        /// convention-based database.
        /// </summary>
        public MsSqlPriletorDB()
            : base("Name=Priletor")
        {
            // Every constructor ends with this call. A context built without it would load and
            // save dates with no shifting at all.
            InitializePartial();
        }

        /// <summary>
        /// Creates the context for the given connection string.
        /// </summary>
        /// <param name="connectionString">Connection string to database.</param>
        public MsSqlPriletorDB(string connectionString)
            : base(connectionString)
        {
            // The string is passed to DbContext as is, so it may be a full connection string or a
            // "Name=" reference to a config entry.
            InitializePartial();
        }

        /// <summary>
        /// Creates the context for the given connection string and compiled model.
        /// </summary>
        /// <param name="connectionString">Connection string to database.</param>
        /// <param name="model">Compiled entity framework model.</param>
        public MsSqlPriletorDB(string connectionString, DbCompiledModel model)
            : base(connectionString, model)
        {
            InitializePartial();
        }

        /// <summary>
        /// Creates the context for an existing connection.
        /// </summary>
        /// <param name="existingConnection">Connection to database.</param>
        /// <param name="contextOwnsConnection">True - the context disposes the connection.</param>
        public MsSqlPriletorDB(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
            // The connection is used as given. When contextOwnsConnection is false, the caller
            // must keep it open long enough and dispose of it later.
            InitializePartial();
        }

        /// <summary>
        /// Creates the context for an existing connection and compiled model.
        /// </summary>
        /// <param name="existingConnection">Connection to database.</param>
        /// <param name="model">Compiled entity framework model.</param>
        /// <param name="contextOwnsConnection">True - the context disposes the connection.</param>
        public MsSqlPriletorDB(DbConnection existingConnection, DbCompiledModel model, bool contextOwnsConnection)
            : base(existingConnection, model, contextOwnsConnection)
        {
            InitializePartial();
        }

        /// <summary>
        /// Dispose this instance. Not possible to reuse after this method.
        /// </summary>
        /// <param name="disposing">Dispose flag.</param>
        protected override void Dispose(bool disposing)
        {
            // Only forwards to the base. The shifting state needs no cleanup of its own, because
            // shiftedEntities is emptied at the end of every save.
            base.Dispose(disposing);
        }

        public override int SaveChanges()
        {
            // The finally block restores the dates whether the save succeeds or throws. For
            // example, with an offset of 60, an entity at 08:00 UTC is written as 09:00 and is
            // back at 08:00 in memory afterwards, even if the write failed.
            try { return base.SaveChanges(); }
            finally { RestoreUtcTimes(); }
        }

        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            // The restore runs after the awaited save completes or faults, so the dates stay in
            // database time for the whole asynchronous write.
            try { return await base.SaveChangesAsync(cancellationToken); }
            finally { RestoreUtcTimes(); }
        }

        /// <summary>
        /// Turns the dates shifted for the save back to UTC, so a second save does not add the
        /// offset again.
        /// </summary>
        private void RestoreUtcTimes()
        {
            // Visits only the entities shifted by the last SavingChanges event. Loaded entities
            // that were not added or modified are already in UTC and are left alone.
            foreach (var entity in shiftedEntities)
            {
                var entry = Entry(entity);
                // The state is read before the properties are rewritten. After a successful save,
                // added and modified entries have normally become Unchanged, and that state must
                // be put back below.
                var state = entry.State;
                // This applies the same conversion used at load time. It subtracts the offset and
                // marks the values as UTC, undoing the addition made in ToDatabaseTime.
                entity.GetType().GetProperties().Where(property => property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                    .ToList()
                    .ForEach(property => ToUtcTime(property, entity));
                // Resetting Unchanged makes the restored UTC values the entry's accepted values,
                // so the next save does not write them as edits. A failed save leaves entries
                // Added or Modified, so they are not reset and will be shifted again on retry.
                if (state == EntityState.Unchanged)
                    entry.State = EntityState.Unchanged;
            }
            // Emptying the list stops a later save from converting these entities a second time.
            shiftedEntities.Clear();
        }

        /// <summary>
        /// Check for nullability of parameter.
        /// </summary>
        /// <param name="param">Parameter to be checked.</param>
        /// <returns>True - parameter is null, False - parameter is not null.</returns>
        public bool IsSqlParameterNull(SqlParameter param)
        {
            // SqlValue gives the provider's SQL type, for example SqlInt32.Null for a null int.
            // Such types implement INullable and report SQL NULL through IsNull.
            object sqlValue = param.SqlValue;
            INullable nullable = sqlValue as INullable;
            if (nullable != null)
                return nullable.IsNull;
            // Values that are not SqlTypes count as null only when they are a null reference or
            // DBNull.Value.
            return sqlValue == null || sqlValue == DBNull.Value;
        }

        
        /// <summary>
        /// Specifies model configuration for this context.
        /// </summary>
        /// <param name="modelBuilder">Code first model builder.</param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
	    {
            modelBuilder.HasDefaultSchema(string.Empty);
            // A single resolver instance is passed to every configuration below, so they all
            // resolve names the same way.
            INameResolver nameResolver = new MsSqlNameResolver();

            base.OnModelCreating(modelBuilder);

            // Each DbSet above has a configuration here with the matching type name, 74 of each.
            // Adding or removing an entity means changing both lists.
            modelBuilder.Configurations.Add(new AggrACodeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new AggrSampleADeptConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new CollectionGroupConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new CollectionGroupSampleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new CustomViewConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new DashboardConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new DepartmentConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new DepartmentGroupConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new DeptResultEntryTplConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new DocumentTypeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new EventLogConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new FieldConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new GroupResultEntryTemplateConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new GroupRoleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new InventoriesUploadConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new InventoryConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new LastViewedObjectConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new LocationConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new LocationCodeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new LocationCodeGroupConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new LocationStorageRuleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new LocationUploadConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new MixTemplCompConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new MixtureComponentConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new MixtureTemplateConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new NotificationConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new NotificationTypeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new OgroupConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new PackagingConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new PageConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new PageFieldConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new PermissionConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ProductConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ProductDocumentConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ProductImageConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ProductSafetyTypeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ProductStorageRuleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ProductWarningTypeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ResultEntryTplExtConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new RoleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SafetyTypeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SampleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SampleImageConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SampleLogConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SaRecordConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SettingConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new StorageRuleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SupplierConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new SysmgrConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new TopViewedObjectConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UnitConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UploadConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UploadTypeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UresourceConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserExtensionConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserFieldConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserGroupConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserheadConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserInterfaceItemConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserPageFieldConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserPageFilterConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserResultEntryTemplateConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new UserRoleConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new VendorConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new VendorProductConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new VendorProductsUploadConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplateConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplateAccessRightConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplateADeptConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplateAnalysesCodeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplateLocOwnerConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplateLocCodeConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new ViewTemplatePageFieldConfiguration(nameResolver));
            modelBuilder.Configurations.Add(new WarningTypeConfiguration(nameResolver));
        }
        

        #region Timezones

        /// <summary>
        /// Subscribes to the materialization and saving events.
        /// </summary>
        private void InitializePartial()
        {
            ((IObjectContextAdapter)this).ObjectContext.ObjectMaterialized += ObjectMaterialized;
            ((IObjectContextAdapter)this).ObjectContext.SavingChanges += ObjectContext_SavingChanges;
        }

        /// <summary>
        /// Converts DateTime properties of added and modified entities to database time before saving.
        /// </summary>
        /// <param name="sender">Object context being saved.</param>
        /// <param name="e">Event arguments.</param>
        private void ObjectContext_SavingChanges(object sender, EventArgs e)
        {
            // Starts a new list for this save. Entities from a save that went through the
            // overrides above were already restored and removed.
            shiftedEntities.Clear();
            // Only Added and Modified entries are converted. Deleted and Unchanged entities keep
            // their UTC values, because their dates are not written.
            foreach (var entry in ((ObjectContext)sender).ObjectStateManager
                .GetObjectStateEntries(EntityState.Added | EntityState.Modified))
            {
                // Reflection picks every public DateTime and DateTime? property, whether or not it
                // is mapped to a column, so unmapped date properties are shifted too.
                entry.Entity.GetType().GetProperties().Where(property => property.PropertyType == typeof(DateTime) ||
                        property.PropertyType == typeof(DateTime?))
                    .ToList()
                    .ForEach(property => ToDatabaseTime(property, entry.Entity));
                // Every added or modified entity is recorded, even one with no date properties,
                // and RestoreUtcTimes later visits it and finds nothing to convert.
                shiftedEntities.Add(entry.Entity);
            }
        }

        /// <summary>
        /// Set all DateTime columns from database time to UTC during select.
        /// </summary>
        /// <param name="sender">Object context.</param>
        /// <param name="e">Event arguments.</param>
        private void ObjectMaterialized(object sender, ObjectMaterializedEventArgs e)
        {
            // This runs once for each entity created from a query result, before the query returns
            // it, so callers only ever see the UTC values.
            var dateTimeProperties = e.Entity.GetType().GetProperties()
                .Where(property => property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                .ToList();

            // Entities without date properties are skipped, so their entry state is not touched.
            if (dateTimeProperties.Any())
            {
                dateTimeProperties.ForEach(property => ToUtcTime(property, e.Entity));
                // Sets the entry back to Unchanged after the conversion, so a freshly loaded
                // entity is treated as unmodified rather than as holding edits to every date.
                this.Entry(e.Entity).State = EntityState.Unchanged;
            }
        }

        /// <summary>
        /// Set UTC time of property in the value on selecting.
        /// </summary>
        /// <param name="property">Property to be modified.</param>
        /// <param name="value">Value which contains property.</param>
        private void ToUtcTime(PropertyInfo property, object value)
        {
            object propertyValue = property.GetValue(value, null);

            // The name is read from the current thread's principal for each property converted.
            // The cast requires that principal to be a ClaimsPrincipal. Without a "database" claim
            // the name falls back to an empty string, and the check below decides whether that is
            // accepted.
            string database = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;

            // An unknown name stops the conversion with BaseLabworkException. The exception
            // propagates out of the query or save that triggered it.
            if (!DBConnection.TimeZoneInfoStore.Instance.Databases.ContainsKey(database))
                throw new BaseLabworkException("Timezones failed. Database not found.");

            // Both bounds are exclusive, and a DateTime outside them falls through to the final
            // return unchanged. For example, with an offset of 120, a stored 12:00 becomes 10:00
            // with Kind set to UTC.
            if (property.PropertyType == typeof(DateTime) && (DateTime)propertyValue > ConfigurationConstants.MinValidDate
                && (DateTime)propertyValue < ConfigurationConstants.MaxValidDate)
                propertyValue = DateTime.SpecifyKind((DateTime)propertyValue, DateTimeKind.Utc).AddMinutes(-1 * DBConnection.TimeZoneInfoStore.Instance.Databases[database]);
            else if (property.PropertyType == typeof(DateTime?))
            {
                DateTime? date = (DateTime?)propertyValue;

                // A null date needs no conversion and is not written back.
                if (date == null)
                    return;

                // A nullable date outside the valid range keeps its value, but it is still written
                // back unchanged below.
                if (date.Value > ConfigurationConstants.MinValidDate && date.Value < ConfigurationConstants.MaxValidDate)
                    propertyValue = DateTime.SpecifyKind(date.Value, DateTimeKind.Utc).AddMinutes(-1 * DBConnection.TimeZoneInfoStore.Instance.Databases[database]);
            }
            else
                return;

            // The property is written back through its setter, which for a tracked entity changes
            // the current value the context sees.
            property.SetValue(value, propertyValue, null);
        }

        /// <summary>
        /// Set database time of property in the value on saving.
        /// </summary>
        /// <param name="property">Property to be modified.</param>
        /// <param name="value">Value which contains property.</param>
        private void ToDatabaseTime(PropertyInfo property, object value)
        {
            // This mirrors ToUtcTime with the opposite sign, so a save followed by a restore
            // returns each in-range date to its earlier value.
            object propertyValue = property.GetValue(value, null);

            // The database name is resolved the same way as on load, so saves depend on the same
            // claim and store entry as queries.
            string database = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;

            if (!DBConnection.TimeZoneInfoStore.Instance.Databases.ContainsKey(database))
                throw new BaseLabworkException("Timezones failed. Database not found.");

            // Adds the offset without changing DateTimeKind. For example, with an offset of 120,
            // 10:00 becomes 12:00, and RestoreUtcTimes later brings it back to 10:00 UTC.
            if (property.PropertyType == typeof(DateTime) && (DateTime)propertyValue > ConfigurationConstants.MinValidDate
                && (DateTime)propertyValue < ConfigurationConstants.MaxValidDate)
                propertyValue = ((DateTime)propertyValue).AddMinutes(DBConnection.TimeZoneInfoStore.Instance.Databases[database]);
            else if (property.PropertyType == typeof(DateTime?))
            {
                DateTime? date = (DateTime?)propertyValue;

                // A null date is stored as NULL without any shifting.
                if (date == null)
                    return;

                // Out-of-range nullable dates are saved as they are, matching the way ToUtcTime
                // leaves such values when loading.
                if (date.Value > ConfigurationConstants.MinValidDate && date.Value < ConfigurationConstants.MaxValidDate)
                    propertyValue = date.Value.AddMinutes(DBConnection.TimeZoneInfoStore.Instance.Databases[database]);
            }
            else
                return;

            // The shifted value is written into the entity, so it is what the pending insert or
            // update sends to the database.
            property.SetValue(value, propertyValue, null);
        }

        #endregion
        /// <summary>
        /// These explicit interface members forward to the DbContext members. Code that holds only
        /// IPriletorDB can reach change tracking, configuration and validation without depending on
        /// DbContext.
        /// </summary>
        DbChangeTracker IPriletorDB.ChangeTracker => base.ChangeTracker;
        DbContextConfiguration IPriletorDB.Configuration => base.Configuration;
        Database IPriletorDB.Database => base.Database;
        DbEntityEntry<TEntity> IPriletorDB.Entry<TEntity>(TEntity entity) => base.Entry(entity);
        /// <summary>
        /// Entries obtained here see UTC dates except during a save, because dates hold database
        /// time only between SavingChanges and RestoreUtcTimes.
        /// </summary>
        DbEntityEntry IPriletorDB.Entry(object entity) => base.Entry(entity);
        IEnumerable<DbEntityValidationResult> IPriletorDB.GetValidationErrors() => base.GetValidationErrors();
    }
}
