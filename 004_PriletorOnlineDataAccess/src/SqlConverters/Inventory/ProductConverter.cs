/*
 * Maps a product entity to a product model. Its base unit, documents and safety, storage and
 * warning links are each converted by their own converters. Documents are the only collection that
 * gets sorted, and they also supply the main image link.
 */
using System.Linq;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class ProductConverter
    {
        public static ProductModel ToModel(this Entities.Product entity)
        {
            if(entity == null){
                return null;
            }
            // BaseUnit uses depth 1, so the base unit's own base unit is also included. Unlike in
            // InventoryConverter, the document and link collections here are used without null
            // checks.
            return new ProductModel {
                Id = entity.Id,
                Name = entity.Name,
                Description = entity.Description,
                CASNumber = entity.CasNumber,
                ExpiryAlertDays = entity.ExpiryAlertDays,
                NeedCertification = entity.NeedCertification,
                BaseUnit = entity.Unit.ToModel(1),
                ProductDocuments = entity.ProductDocuments.Select(pd =>{
                    // Documents are sorted by OrderNumber from highest to lowest, with ties
                    // ordered by CreatedOn. MainImageLink instead takes the upload path of the
                    // unsorted document whose OrderNumber is 1, or null if there is none.
                    return pd.ToModel();
                }).OrderByDescending(x => x.OrderNumber).ThenBy(x => x.CreatedOn).ToList(),
                MainImageLink = entity.ProductDocuments?.FirstOrDefault(x => x.OrderNumber == 1)?.Upload?.Path,
                ProductSafetyTypes = entity.ProductSafetyTypes.Select(pst =>{
                    return pst.ToModel();
                }).ToList(),
                ProductStorageRules = entity.ProductStorageRules.Select(psr =>{
                    return psr.ToModel();
                }).ToList(),
                ProductWarningTypes = entity.ProductWarningTypes.Select(pwt =>{
                    return pwt.ToModel();
                }).ToList(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
