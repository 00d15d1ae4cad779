/*
 * Stores and reads mixture templates through an Entity Framework context, and builds a mixture by
 * drawing amounts from inventory. Every public method opens its own context from ContextFactory
 * with the application's connection info and disposes it before returning, so no tracked entities
 * are shared between calls. Reads eagerly load the unit and component graphs. GetByIdAsync and
 * Search then replace each component's product with a fuller load through
 * PopulateMixtureTemplatesProducts. GetFilledMixture goes through the template's components,
 * taking stock first from partly used inventory and then from full inventory, through
 * GetFilledMixtureComponents, which lowers the remaining amount by reference.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.SqlConverters.Mixtures;
using Priletor.Online.Models;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Mixtures;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Mixtures
{
    // The sibling namespace SqlRepositories.Inventory would hide the entity type otherwise.
    using Inventory = Priletor.Online.DataAccess.Entities.Inventory;

    public class MixtureTemplateRepository : InitRepository, IMixtureTemplateRepository
    {
        public MixtureTemplateRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
        }

        #region Get

        /// <summary>
        /// Returns null when no template has the id; otherwise it loads the template unit with its
        /// base unit, and each component's product and unit, before refreshing the products and
        /// converting.
        /// </summary>
        public async Task<MixtureTemplateModel> GetByIdAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var entity = await dbContext.MixtureTemplates
                    .Include(x => x.Unit.BaseUnit)
                    .Include(x => x.MixTemplComps.Select(y => y.Product))
                    .Include(x => x.MixTemplComps.Select(y => y.Unit.BaseUnit))
                    .FirstOrDefaultAsync(x => x.Id == id);
                if (entity == null)
                {
                    return null;
                }
                // Swaps each component's product for one loaded with documents, images, safety,
                // storage and warning data; this has to happen while dbContext is still open.
                PopulateMixtureTemplatesProducts(dbContext, entity);

                return entity.ToModel();
            }
        }

        public async Task<MixtureTemplateModel> GetByNameAsync(string name)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Matches the name as the database compares it and includes no unit or component
                // navigation properties.
                var entity = await dbContext.MixtureTemplates.FirstOrDefaultAsync(i => i.Name == name);
              return entity.ToModel();
            }
        }

        public async Task<IEnumerable<MixtureTemplateModel>> GetAllAsync()
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Sorted by name; the template unit is loaded without its base unit, and products
                // are not refreshed, unlike GetByIdAsync.
                var entities = await dbContext.MixtureTemplates
                    .Include(x => x.Unit)
                    .Include(x => x.MixTemplComps.Select(y => y.Product))
                    .Include(x => x.MixTemplComps.Select(y => y.Unit.BaseUnit))
                    .OrderBy(x => x.Name)
                    .ToListAsync();

                // The Select is deferred and runs when the caller enumerates the result, after
                // this using block has disposed the context, so it works only on what ToListAsync
                // already loaded.
                return entities.Select(x => x.ToModel());
            }
        }

        #endregion Get

        #region Create

        /// <summary>
        /// Checks that each component's product and unit exist and share a base unit, saves the new
        /// template with its components, and returns it reloaded from the database.
        /// </summary>
        public async Task<MixtureTemplateModel> Create(MixtureTemplateModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Product and unit ids are gathered so that each table is queried once rather than
                // once per component; repeated ids do no harm in Contains.
                var prodIds = model.Components.Select(x => x.Product.Id).ToList();

                List<Product> products = await dbContext.Products.Include(x => x.Unit)
                                                                  .Where(x => prodIds.Contains(x.Id))
                                                                  .ToListAsync();
                var unitIds = model.Components.Select(x => x.Unit.Id).ToList();

                List<Unit> units = await dbContext.Units.Where(x => unitIds.Contains(x.Id)).ToListAsync();
                
                MixtureTemplate entity = dbContext.MixtureTemplates.Create();
                
                MixtureTemplateConverter.PopulateNewEntity(model, entity);

                foreach (var item in model.Components)
                {
                    Product prod = products.FirstOrDefault(x => x.Id == item.Product.Id);
                    if (prod == null)
                    {
                        throw new DbEntityValidationException($"No Product was found with the id: {item.Product.Id}");
                    }

                    // A product's base unit is its unit's BaseUnitId, or the product's own
                    // BaseUnitId when that unit has none.
                    var prodBaseUnitId = prod.Unit.BaseUnitId ?? prod.BaseUnitId;

                    Unit unit = units.FirstOrDefault(x => x.Id == item.Unit.Id);
                    if (unit == null)
                    {
                        throw new DbEntityValidationException($"No Unit was found with the id: {item.Unit.Id}");
                    }

                    // A unit without a BaseUnitId counts as a base unit, so its own id is used.
                    // Example: product base 5 and component unit id 5 with no base gives 5 and 5,
                    // which is accepted; a component unit whose base is 9 is rejected.
                    var unitBaseUnitId = unit.BaseUnitId ?? unit.Id;

                    // Throwing here happens before SaveChangesAsync, so a single bad component
                    // leaves nothing written.
                    if (prodBaseUnitId != unitBaseUnitId)
                    {
                        throw new DbEntityValidationException("Unsupported unit conversion.");
                    }

                    // Each component is created through the set and added to the template's
                    // collection, so the template's generated id is set on it during the save.
                    MixTemplComp mixTemplComp = dbContext.MixTemplComps.Create();

                    MixtureTemplateComponentConverter.PopulateNewEntity(item, mixTemplComp);
                    entity.MixTemplComps.Add(mixTemplComp);
                }

                dbContext.MixtureTemplates.Add(entity);

                await dbContext.SaveChangesAsync();

                // Reloads with the same includes as GetByIdAsync so the model carries generated
                // ids and navigation data; products are not refreshed here.
                var resultEntity = await dbContext.MixtureTemplates
                    .Include(x => x.Unit.BaseUnit)
                    .Include(x => x.MixTemplComps.Select(y => y.Product))
                    .Include(x => x.MixTemplComps.Select(y => y.Unit.BaseUnit))
                    .FirstOrDefaultAsync(x => x.Id == entity.Id);

                return resultEntity.ToModel();
            }
        }

        #endregion Create

        #region Update

        /// <summary>
        /// Throws ObjectNotFoundException when the template is missing. Otherwise it copies the
        /// template fields and syncs the components: stored ones absent from the model are removed,
        /// ones with Id 0 are added, and the rest are updated. Products and units are not validated
        /// as they are in Create.
        /// </summary>
        public async Task Update(MixtureTemplateModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var mixtureTemplate = await dbContext.MixtureTemplates
                    .Include(x => x.MixTemplComps.Select(y => y.Product))
                    .Include(x => x.MixTemplComps.Select(y => y.Unit))
                    .FirstOrDefaultAsync(x => x.Id == model.Id);

                if (mixtureTemplate != null)
                {
                    MixtureTemplateConverter.PopulateEntity(model, mixtureTemplate);

                    // Example: stored components 3, 4 and 5 with model components 0, 4 and 5
                    // remove 3, add the one with id 0, and update 4 and 5.
                    var mixTemplCompsIdsToRemove = mixtureTemplate.MixTemplComps.Select(x => x.Id).Except(model.Components.Select(x => x.Id)).ToList();

                    foreach (var item in mixTemplCompsIdsToRemove)
                    {
                        dbContext.MixTemplComps.Remove(mixtureTemplate.MixTemplComps.SingleOrDefault(x => x.Id == item));
                    }

                    foreach (MixtureTemplateComponentModel item in model.Components.Where(x => x.Id == 0))
                    {
                        MixTemplComp mixTemplComp = dbContext.MixTemplComps.Create();

                        MixtureTemplateComponentConverter.PopulateNewEntity(item, mixTemplComp);

                        mixtureTemplate.MixTemplComps.Add(mixTemplComp);
                    }

                    foreach (MixtureTemplateComponentModel item in model.Components.Where(x => x.Id != 0))
                    {
                        // Only the components already loaded for this template are searched.
                        MixTemplComp entity = mixtureTemplate.MixTemplComps.SingleOrDefault(x => x.Id == item.Id);

                        // The component's owning template id must equal the model id before its
                        // fields are copied; a mismatch throws.
                        if (entity.MixtureTemplateId == model.Id)
                        {
                            MixtureTemplateComponentConverter.PopulateEntity(item, entity);
                        }
                        else
                        {
                            throw new ObjectNotFoundException($"No Mixture template component with the id: {item.Id} was found in Mixture template with the id: { model.Id }");
                        }

                    }

                    // Removals, additions and edits all go in one save, so a throw in the loops
                    // above leaves the database unchanged.
                    await dbContext.SaveChangesAsync();
                }
                else
                {
                    throw new ObjectNotFoundException($"No Mixture template was found with the id: {model.Id}");
                }
            }
        }

        #endregion Update

        #region Delete

        public async Task Delete(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Inventories are loaded with the template but are not removed here.
                var entity = await dbContext.MixtureTemplates.Include(x => x.Inventories).Include(x => x.MixTemplComps).SingleOrDefaultAsync(x => x.Id == id);
                if (entity == null)
                {
                    throw new ObjectNotFoundException($"No Mixture template was found with the id: {id}");
                }

                // Components are marked for removal before the template so that both deletions are
                // written in the same SaveChangesAsync.
                dbContext.MixTemplComps.RemoveRange(entity.MixTemplComps);
                
                dbContext.MixtureTemplates.Remove(entity);

                await dbContext.SaveChangesAsync();
            }
        }

        #endregion Delete

        #region Search

        /// <summary>
        /// Filters, counts, sorts and pages templates, then loads the graphs only for the page that
        /// is returned.
        /// </summary>
        public async Task<PageResponse<MixtureTemplateModel>> Search(PageRequest<MixtureTemplateFilter> request)
        {
            var result = new PageResponse<MixtureTemplateModel>(request);

            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var query = dbContext.MixtureTemplates.AsQueryable();

                if (request?.Filter != null)
                {
                    query = ApplyFilter(query, request.Filter);
                }

                // The count is taken after filtering but before sorting and paging, so TotalCount
                // covers every matching row, not just the page.
                result.TotalCount = await query.CountAsync();

                if (request != null && !string.IsNullOrEmpty(request.SortField))
                {
                    query = ApplySorting(query, request.SortField, request.SortOrder);
                }
                else
                {
                    // LINQ to Entities needs an ordered query before Skip, so Id is the default
                    // order when no sort field is given.
                    query = query.OrderBy(i => i.Id);
                }

                if (request != null)
                {
                    query = query.Skip(request.Skip);
                    // A Take of zero or less means no limit. Example: Skip 20 with Take 10 returns
                    // rows 21–30; Skip 20 with Take 0 returns everything after row 20.
                    if (request.Take > 0)
                    {
                        query = query.Take(request.Take);
                    }
                }

                // The includes come after paging, so only the templates on the page are loaded
                // with their units and components.
                var templates = await query.Include(x => x.Unit.BaseUnit)
                    .Include(x => x.MixTemplComps.Select(y => y.Product))
                    .Include(x => x.MixTemplComps.Select(y => y.Unit.BaseUnit))
                    .Include(x => x.MixTemplComps)
                    .ToListAsync();

                // Products for every template on the page are refreshed in a single query.
                PopulateMixtureTemplatesProducts(dbContext, templates.ToArray());

                result.PageItems = templates.Select(i => i.ToModel()).ToList();
            }

            return result;
        }

        /// <summary>
        /// Collects the product ids of all components, loads those products once with their
        /// documents, images, safety types, storage rules, warning types and unit, and assigns the
        /// matching one to each component. params lets callers pass a single template.
        /// </summary>
        private static void PopulateMixtureTemplatesProducts(IPriletorDB dbContext, params MixtureTemplate[] mixtureTemplates)
        {
            var productids = mixtureTemplates.SelectMany(x => x.MixTemplComps.Select(y => y.ProductId)).ToList();

            List<Product> products = dbContext.Products.Include(x => x.ProductDocuments)
                                                      .Include(x => x.ProductImages)
                                                      .Include(x => x.ProductSafetyTypes)
                                                      .Include(x => x.ProductSafetyTypes.Select(y => y.SafetyType))
                                                      .Include(x => x.ProductStorageRules)
                                                      .Include(x => x.ProductStorageRules.Select(y => y.StorageRule))
                                                      .Include(x => x.ProductWarningTypes)
                                                      .Include(x => x.ProductWarningTypes.Select(y => y.WarningType))
                                                      .Include(x => x.Unit)
                                                      .Where(x => productids.Contains(x.Id))
                                                      .ToList();

            // Matching is by y.Product.Id, so each component's Product must already be loaded, as
            // both callers ensure; a product not found in the list is assigned as null.
            mixtureTemplates.ToList().ForEach(x => x.MixTemplComps.ToList().ForEach(y => y.Product = products.FirstOrDefault(prod => prod.Id == y.Product.Id)));
        }

        private IQueryable<MixtureTemplate> ApplySorting(IQueryable<MixtureTemplate> query, string sortField, SortOrder sortOrder)
        {
            // Only the Name field is recognised, compared without regard to case. Any other value
            // orders the query by id.
            if (sortField.Equals(MixtureTemplateSortFields.Name.GetTitle(), System.StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.Name);
            }

            return query.OrderBy(i => i.Id);
        }

        /// <summary>
        /// Sorts descending only for SortOrder.Desc and ascending otherwise. ThenBy on Id gives
        /// rows with equal keys a fixed order, so paging neither repeats nor skips them.
        /// </summary>
        private IQueryable<MixtureTemplate> ApplySortingDirection<TKey>(IQueryable<MixtureTemplate> query, SortOrder sortOrder,
        System.Linq.Expressions.Expression<System.Func<MixtureTemplate, TKey>> keySelector)
        {
            if (sortOrder == SortOrder.Desc)
            {
                return query.OrderByDescending(keySelector).ThenBy(x => x.Id);
            }
            else
            {
                return query.OrderBy(keySelector).ThenBy(x => x.Id);
            }
        }

        private IQueryable<MixtureTemplate> ApplyFilter(IQueryable<MixtureTemplate> query, MixtureTemplateFilter filter)
        {
            if (!string.IsNullOrEmpty(filter.Name))
            {
                // Matches the name as a substring, ignoring case, by lowering both sides.
                query = query.Where(i => i.Name.ToLower().Contains(filter.Name.ToLower()));
            }

            if (filter.Created != null)
            {
                // Both bounds are inclusive, and both From and To are applied together whenever
                // Created is set.
                query = query.Where(i => i.CreatedOn >= filter.Created.From && i.CreatedOn <= filter.Created.To);
            }

            return query;
        }

        #endregion Search

        #region Mixtures methods

        public async Task<MixtureModel> GetFilledMixture(MixtureTemplateModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Fewer distinct product ids than components means a product repeats. Example:
                // products 4, 4 and 7 give two distinct ids for three components, so the method
                // throws.
                IEnumerable<int> prodIds = model.Components.Select(x => x.Product.Id).Distinct();

                if (prodIds.Count() < model.Components.Count())
                {
                    throw new DbEntityValidationException("There are duplicated inventories in mixture components.");
                }

                // Only inventory tied to vendor products of the requested products is considered.
                List<VendorProduct> vendorProducts = await dbContext.VendorProducts.Where(x => prodIds.Contains(x.ProductId)).ToListAsync();

                List<int> vendorProductIds = vendorProducts.Select(vp => vp.Id).ToList();

                // Builds a query that is not yet run: usable stock has a positive available amount
                // and a vendor product, and has not expired; a null shelf life never expires. Each
                // component narrows it further below.
                IQueryable<Inventory> inventoriesQuery = dbContext.Inventories.Include(i => i.VendorProduct.Product)
                                                                              .Where(i => i.AvailableAmount > 0 &&
                                                                                     i.VendorProductId != null &&
                                                                                     vendorProductIds.Contains((int)i.VendorProductId) &&
                                                                                     (i.ShelfLife == null ||
                                                                                     i.ShelfLife >= System.DateTime.UtcNow));

                // All units are loaded once for the per-component lookups.
                List<Unit> units = await dbContext.Units.ToListAsync();
                
                List<MixtureComponentModel> components = new List<MixtureComponentModel>();
                foreach (MixtureTemplateComponentModel modelComponent in model.Components)
                {
                    // Partly used stock, with AmountPercent below 100, comes first. It is ordered
                    // by smallest quantity in base units, then earliest shelf life, with a null
                    // shelf life sorting last.
                    List<Inventory> inventories = await inventoriesQuery.Where(i => i.VendorProduct.ProductId == modelComponent.Product.Id && i.AmountPercent < 100)
                                                                        .OrderBy(i => i.AvailableAmount * i.StorageUnit.ConversionFactor)
                                                                        .ThenBy(x => x.ShelfLife ?? System.DateTime.MaxValue)
                                                                        .ToListAsync();
                    
                    Unit componentUnit = units.FirstOrDefault(x => x.Id == modelComponent.Unit.Id);
                    if (componentUnit == null)
                    {
                        throw new DbEntityValidationException($"No Unit was found with the id: {modelComponent.Unit.Id}");
                    }
                    
                    // Copied into a local so that the helper can lower it by reference; after the
                    // call it holds the amount still uncovered.
                    float componentAmount = modelComponent.Amount;
                    
                    IEnumerable <MixtureComponentModel> comps = GetFilledMixtureComponents(inventories, componentUnit, ref componentAmount);
                    
                    components.AddRange(comps);
                    
                    // Full stock is used only if partial stock fell short. It is ordered by
                    // earliest shelf life first, then by smallest quantity.
                    if (componentAmount > 0)
                    {
                        List<Inventory> fullInventories = await inventoriesQuery.Where(i => i.VendorProduct.ProductId == modelComponent.Product.Id && i.AmountPercent == 100)
                                                                                .OrderBy(x => x.ShelfLife ?? System.DateTime.MaxValue)
                                                                                .ThenBy(i => i.AvailableAmount * i.StorageUnit.ConversionFactor)
                                                                                .ToListAsync();
                        
                        comps = GetFilledMixtureComponents(fullInventories, componentUnit, ref componentAmount);
                        components.AddRange(comps);
                    }
                }

                // Any amount still uncovered after both passes is not reported; the mixture simply
                // holds less than the template asks for that component.
                return new MixtureModel() { MixtureComponents = components };
            }
        }

        /// <summary>
        /// Fills the target greedily in the order given, adding one component per inventory used,
        /// each expressed in the component's unit, and lowers targetAmount as it goes.
        /// </summary>
        private IEnumerable<MixtureComponentModel> GetFilledMixtureComponents(IEnumerable<Inventory> inventories, Unit componentUnit, ref float targetAmount)
        {
            List<MixtureComponentModel> components = new List<MixtureComponentModel>();
            
            foreach (Inventory inventory in inventories)
            {
                // Once the target is covered, the remaining inventories are left unused.
                if (targetAmount <= 0)
                {
                    break;
                }

                MixtureComponentModel comp = new MixtureComponentModel()
                {
                    Amount = 0,
                    InventoryComponent = inventory.ToInventoryModel(),
                    UnitId = componentUnit.Id,

                    Unit = UnitConverter.ToModel(componentUnit)
                };

                // Compares in base units by multiplying each amount by its unit's conversion
                // factor. Example: a target of 1.5 at factor 1000 is 1500, and 2 available at
                // factor 1000 is 2000, so the whole target fits.
                if ((targetAmount* componentUnit.ConversionFactor) <= (inventory.AvailableAmount* inventory.StorageUnit.ConversionFactor) )
                {
                    // Truncates to two decimals through decimal: 1.237 becomes 1.23.
                    comp.Amount = (int)((decimal)targetAmount * 100) / 100f;
                    targetAmount = 0;
                }
                else
                {
                    if(inventory.StorageUnit.ConversionFactor == componentUnit.ConversionFactor)
                    {
                        comp.Amount = (int)((decimal)inventory.AvailableAmount * 100) / 100f;
                    }
                    else
                    {
                        // Converts the available amount into the component's unit. Example:
                        // storage factor 1000 over component factor 1 gives a ratio of 1000, so
                        // 0.25 available becomes 250.
                        float conversionValue = inventory.StorageUnit.ConversionFactor / componentUnit.ConversionFactor;

                        comp.Amount = (int)((decimal)(inventory.AvailableAmount * conversionValue) * 100) / 100f;
                    }

                    // Subtracts in decimal to avoid float noise. Example: a target of 500 less 250
                    // taken leaves 250 for the next inventory; because of truncation, the
                    // remainder can carry a part smaller than a hundredth.
                    targetAmount = (float)((decimal)targetAmount - (decimal)comp.Amount);
                }

                components.Add(comp);
            }

            return components;
        }

        #endregion Mixtures methods
    }
}
