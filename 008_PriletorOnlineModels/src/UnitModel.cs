/*
 * Names a unit and may link it, through the nullable BaseUnitId, to a base unit with a float
 * ConversionFactor.
 */
namespace Priletor.Online.Models
{
    public class UnitModel : BaseModel
    {
        public string Name { get; set; }
        public int? BaseUnitId { get; set; }
        public UnitModel BaseUnit { get; set; }
        public float ConversionFactor { get; set; }

    }
}
