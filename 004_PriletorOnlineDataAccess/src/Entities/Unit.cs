/*
 * Entity Framework entity for a unit of measure that can point to another unit as its base through
 * BaseUnitId and BaseUnit. Several other entities reference it, and each of those references
 * appears here as a virtual reverse collection that can be lazily loaded.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A unit of measure; ConversionFactor converts it to its base unit. Mapped to CIM_Units by
    /// UnitConfiguration.
    /// </summary>
    public class Unit
    {
        public Unit()
        {
            // Inventory refers to units in two roles, so each role has its own list; all eight
            // collections start empty so a new unit can be filled without null checks.
            ConsumptionUnit = new List<Inventory>();
            StorageUnit = new List<Inventory>();
            MixTemplComps = new List<MixTemplComp>();
            MixtureComponents = new List<MixtureComponent>();
            MixtureTemplates = new List<MixtureTemplate>();
            Products = new List<Product>();
            Units = new List<Unit>();
            VendorProducts = new List<VendorProduct>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a unit may have no base unit, and BaseUnit then stays null.
        /// </summary>
        public int? BaseUnitId { get; set; }
        /// <summary>
        /// Single-precision float, so the factor keeps about seven significant digits.
        /// </summary>
        public float ConversionFactor { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Unit BaseUnit { get; set; }

        // Reverse navigation
        /// <summary>Inventories consumed in this unit.</summary>
        public virtual ICollection<Inventory> ConsumptionUnit { get; set; }
        /// <summary>Inventories stored in this unit.</summary>
        public virtual ICollection<Inventory> StorageUnit { get; set; }
        public virtual ICollection<MixTemplComp> MixTemplComps { get; set; }
        public virtual ICollection<MixtureComponent> MixtureComponents { get; set; }
        public virtual ICollection<MixtureTemplate> MixtureTemplates { get; set; }
        public virtual ICollection<Product> Products { get; set; }
        public virtual ICollection<Unit> Units { get; set; }
        public virtual ICollection<VendorProduct> VendorProducts { get; set; }
    }
}
