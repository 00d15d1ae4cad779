/*
 * Holds a named safety type with a description and audit fields. Products take it through
 * ProductSafetyType join rows, kept in a collection that the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A safety type of products. Mapped to CIM_SafetyTypes by SafetyTypeConfiguration.
    /// </summary>
    public class SafetyType
    {
        public SafetyType()
        {
            ProductSafetyTypes = new List<ProductSafetyType>();
        }

        /// <summary>
        /// This is the value ProductSafetyType.SafetyTypeId holds to link a product to this type.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<ProductSafetyType> ProductSafetyTypes { get; set; }
    }
}
