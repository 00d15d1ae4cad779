using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An amount of one inventory (InventoryComponent) used in a mixture (InventoryMixture). Mapped to
    /// CIM_MixtureComponents by MixtureComponentConfiguration.
    /// </summary>
    public class MixtureComponent
    {
        public int Id { get; set; }
        public int InventoryMixtureId { get; set; }
        public int InventoryComponentId { get; set; }
        public float Amount { get; set; }
        public int UnitId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Inventory InventoryComponent { get; set; }
        public virtual Inventory InventoryMixture { get; set; }
        public virtual Unit Unit { get; set; }
    }
}
