/*
 * Joins a product to a safety type by their ids and also holds the safety type object.
 */
namespace Priletor.Online.Models
{
    public class ProductSafetyTypeModel : BaseModel
    {
        public int ProductId { get; set; }
        public int SafetyTypeId { get; set; }

        public SafetyTypeModel SafetyType { get; set; }
    }
}
