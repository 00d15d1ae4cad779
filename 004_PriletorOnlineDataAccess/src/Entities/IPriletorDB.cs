/*
 * Declares one DbSet per entity together with the DbContext members that repositories call, so
 * repository code works the same against either implementing context. Changes made through the
 * sets or through Entry are written only when SaveChanges or SaveChangesAsync runs. IDisposable is
 * required because disposing the context ends its change tracking and releases its connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// The Entity Framework context of the whole schema, as the repositories see it. MsSqlPriletorDB
    /// and OraclePriletorDB implement it, and ContextFactory hands out one or the other by the
    /// connection's provider.
    /// </summary>
    public interface IPriletorDB : IDisposable
    {
        /// <summary>
        /// A class that implements this interface must expose a settable DbSet for every entity
        /// listed here. Adding an entity therefore means adding a set here and in each implementing
        /// context.
        /// </summary>
        DbSet<AggrACode> AggrACodes { get; set; }
        DbSet<AggrSampleADept> AggrSampleADepts { get; set; }
        DbSet<CollectionGroup> CollectionGroups { get; set; }
        DbSet<CollectionGroupSample> CollectionGroupSamples { get; set; }
        DbSet<CustomView> CustomViews { get; set; }
        DbSet<Dashboard> Dashboards { get; set; }
        DbSet<Department> Departments { get; set; }
        DbSet<DepartmentGroup> DepartmentGroups { get; set; }
        DbSet<DeptResultEntryTpl> DeptResultEntryTpls { get; set; }
        DbSet<DocumentType> DocumentTypes { get; set; }
        DbSet<EventLog> EventLogs { get; set; }
        DbSet<Field> Fields { get; set; }
        DbSet<GroupResultEntryTemplate> GroupResultEntryTemplates { get; set; }
        DbSet<GroupRole> GroupRoles { get; set; }
        DbSet<InventoriesUpload> InventoriesUploads { get; set; }
        DbSet<Inventory> Inventories { get; set; }
        DbSet<LastViewedObject> LastViewedObjects { get; set; }
        DbSet<Location> Locations { get; set; }
        DbSet<LocationCode> LocationCodes { get; set; }
        DbSet<LocationCodeGroup> LocationCodeGroups { get; set; }
        DbSet<LocationStorageRule> LocationStorageRules { get; set; }
        DbSet<LocationUpload> LocationUploads { get; set; }
        DbSet<MixTemplComp> MixTemplComps { get; set; }
        DbSet<MixtureComponent> MixtureComponents { get; set; }
        DbSet<MixtureTemplate> MixtureTemplates { get; set; }
        DbSet<Notification> Notifications { get; set; }
        DbSet<NotificationType> NotificationTypes { get; set; }
        DbSet<Ogroup> Ogroups { get; set; }
        DbSet<Packaging> Packagings { get; set; }
        DbSet<Page> Pages { get; set; }
        DbSet<PageField> PageFields { get; set; }
        DbSet<Permission> Permissions { get; set; }
        DbSet<Product> Products { get; set; }
        DbSet<ProductDocument> ProductDocuments { get; set; }
        DbSet<ProductImage> ProductImages { get; set; }
        DbSet<ProductSafetyType> ProductSafetyTypes { get; set; }
        DbSet<ProductStorageRule> ProductStorageRules { get; set; }
        DbSet<ProductWarningType> ProductWarningTypes { get; set; }
        DbSet<ResultEntryTplExt> ResultEntryTplExts { get; set; }
        DbSet<Role> Roles { get; set; }
        DbSet<SafetyType> SafetyTypes { get; set; }
        DbSet<Sample> Samples { get; set; }
        DbSet<SampleImage> SampleImages { get; set; }
        DbSet<SampleLog> SampleLogs { get; set; }
        DbSet<SaRecord> SaRecords { get; set; }
        DbSet<Setting> Settings { get; set; }
        DbSet<StorageRule> StorageRules { get; set; }
        DbSet<Supplier> Suppliers { get; set; }
        DbSet<Sysmgr> Sysmgrs { get; set; }
        DbSet<TopViewedObject> TopViewedObjects { get; set; }
        DbSet<Unit> Units { get; set; }
        DbSet<Upload> Uploads { get; set; }
        DbSet<UploadType> UploadTypes { get; set; }
        DbSet<Uresource> Uresources { get; set; }
        DbSet<UserExtension> UserExtensions { get; set; }
        DbSet<UserField> UserFields { get; set; }
        DbSet<UserGroup> UserGroups { get; set; }
        DbSet<Userhead> Userheads { get; set; }
        DbSet<UserInterfaceItem> UserInterfaceItems { get; set; }
        DbSet<UserPageField> UserPageFields { get; set; }
        DbSet<UserPageFilter> UserPageFilters { get; set; }
        DbSet<UserResultEntryTemplate> UserResultEntryTemplates { get; set; }
        DbSet<UserRole> UserRoles { get; set; }
        DbSet<Vendor> Vendors { get; set; }
        DbSet<VendorProduct> VendorProducts { get; set; }
        DbSet<VendorProductsUpload> VendorProductsUploads { get; set; }
        DbSet<ViewTemplate> ViewTemplates { get; set; }
        DbSet<ViewTemplateAccessRight> ViewTemplateAccessRights { get; set; }
        DbSet<ViewTemplateADept> ViewTemplateADepts { get; set; }
        DbSet<ViewTemplateAnalysesCode> ViewTemplateAnalysesCodes { get; set; }
        DbSet<ViewTemplateLocOwner> ViewTemplateLocOwners { get; set; }
        DbSet<ViewTemplateLocCode> ViewTemplateLocCodes { get; set; }
        DbSet<ViewTemplatePageField> ViewTemplatePageFields { get; set; }
        DbSet<WarningType> WarningTypes { get; set; }

        /// <summary>
        /// These members give access to the matching DbContext members without a cast to the
        /// concrete context: tracked entries, settings such as lazy loading or automatic change
        /// detection, and raw SQL or transactions.
        /// </summary>
        DbChangeTracker ChangeTracker { get; }
        DbContextConfiguration Configuration { get; }
        Database Database { get; }

        /// <summary>
        /// Writes all tracked inserts, updates and deletes in one transaction and returns the
        /// number of entries written. It throws DbEntityValidationException when validation fails,
        /// or DbUpdateException when the store rejects a change.
        /// </summary>
        int SaveChanges();
        /// <summary>
        /// Gives the same result as SaveChanges. The context does not support overlapping
        /// operations, so no other call should run on it until the task completes.
        /// </summary>
        Task<int> SaveChangesAsync();
        DbSet<TEntity> Set<TEntity>() where TEntity : class;
        /// <summary>
        /// Returns the tracking entry of an entity. Setting the entry's State, for example to
        /// Modified, is how a detached entity gets attached and marked for update.
        /// </summary>
        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
        DbEntityEntry Entry(object entity);
        /// <summary>
        /// Runs the same validation that SaveChanges runs and returns only the failing results, so
        /// callers can check before they save.
        /// </summary>
        IEnumerable<DbEntityValidationResult> GetValidationErrors();
    }
}
