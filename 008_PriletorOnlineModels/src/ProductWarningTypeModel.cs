/*
 * Joins a product to a warning type by their ids and also holds the warning type object.
 */
namespace Priletor.Online.Models
{
    public class ProductWarningTypeModel : BaseModel
    {
        public int ProductId { get; set; }
        public int WarningTypeId { get; set; }

        public WarningTypeModel WarningType { get; set; }
    }
}
