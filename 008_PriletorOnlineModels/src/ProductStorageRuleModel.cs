/*
 * Joins a product to a storage rule by their ids and also holds the rule object.
 */
namespace Priletor.Online.Models
{
    public class ProductStorageRuleModel : BaseModel
    {
        public int ProductId { get; set; }
        public int StorageRuleId { get; set; }
        public StorageRuleModel StorageRule { get; set; }
    }
}
