/*
 * Maps a vendor product entity to a model. Its vendor, product, packaging, unit and uploads are
 * each converted by their own converters, and it picks a main image that can come either from the
 * vendor product or from its product.
 */
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;
using System.Linq;

namespace Priletor.Online.DataAccess.SqlConverters.Inventory
{
    public static class VendorProductConverter
    {
        public static VendorProductModel ToModel(this Entities.VendorProduct entity)
        {
            if(entity == null){
                return null;
            }
            // Unit uses the default depth 1. Uploads are sorted by OrderNumber from highest to
            // lowest, then by CreatedOn. MainImageLink first takes the path of the vendor product
            // upload whose OrderNumber is 1. If that gives null, it falls back to the path of the
            // product document whose OrderNumber is 1.
            return new VendorProductModel {
                Id = entity.Id,
                Name = entity.Name,
                Vendor = entity.Vendor.ToModel(),
                Product = entity.Product.ToModel(),
                Package = entity.Packaging.ToModel(),
                Unit = entity.Unit.ToModel(),
                Amount = entity.Amount,
                Uploads = entity.VendorProductsUploads
                    .Select(x =>
                    {
                        return x.ToModel();
                    })
                    .OrderByDescending(x => x.OrderNumber)
                    .ThenBy(x => x.CreatedOn)
                    .ToList(),
                MainImageLink = entity.VendorProductsUploads?.FirstOrDefault(x => x.OrderNumber == 1)?.Upload?.Path ?? entity.Product?.ProductDocuments?.FirstOrDefault(x => x.OrderNumber == 1)?.Upload?.Path,
                RecommendedAmount = entity.RecommendedAmount,
                ThresholdAmountPercent = (int)entity.ThresholdAmountPercent,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }
    }
}
