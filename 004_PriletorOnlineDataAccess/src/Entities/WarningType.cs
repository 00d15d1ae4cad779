/*
 * Entity Framework entity for a named warning type with a description, audit columns and a virtual
 * collection of the product links that use it.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A warning type of products. Mapped to CIM_WarningTypes by WarningTypeConfiguration.
    /// </summary>
    public class WarningType
    {
        public WarningType()
        {
            // Starts empty, so links can be added to a new warning type without a null check.
            ProductWarningTypes = new List<ProductWarningType>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<ProductWarningType> ProductWarningTypes { get; set; }
    }
}
