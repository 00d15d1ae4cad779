/*
 * Links a mixture inventory item to one component inventory item with an Amount in a unit. It
 * holds both the ids and the related objects.
 */
namespace Priletor.Online.Models
{
    public class MixtureComponentModel : BaseModel
    {
        public int InventoryMixtureId { get; set; }
        public int InventoryComponentId { get; set; }
        public float Amount { get; set; }
        public int UnitId { get; set; }
        public virtual InventoryModel InventoryComponent { get; set; }
        public virtual InventoryModel InventoryMixture { get; set; }
        public virtual UnitModel Unit { get; set; }
    }
}
