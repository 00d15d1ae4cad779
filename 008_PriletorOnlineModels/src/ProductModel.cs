/*
 * Describes a product: its name, description, CAS number, certification flag, expiry alert days
 * and base unit. It also lists the product's documents, storage rules, safety types and warning
 * types.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class ProductModel : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CASNumber { get; set; }
        public bool NeedCertification { get; set; }
        public int ExpiryAlertDays { get; set; }
        public UnitModel BaseUnit { get; set; }
        public IEnumerable<ProductDocumentModel> ProductDocuments { get; set; }
        public IEnumerable<ProductStorageRuleModel> ProductStorageRules { get; set; }

        public IEnumerable<ProductSafetyTypeModel> ProductSafetyTypes { get; set; }

        public IEnumerable<ProductWarningTypeModel> ProductWarningTypes { get; set; }

        /// <summary>
        /// MainImageLink is a single string, kept apart from the document list.
        /// </summary>
        public string MainImageLink { get; set; }
    }
}
