/*
 * Joins a location to a storage rule by their ids and also holds the rule object.
 */
namespace Priletor.Online.Models
{
    public class LocationStorageRuleModel : BaseModel
    {
        public int LocationId { get; set; }

        public int StorageRuleId { get; set; }

        public StorageRuleModel StorageRule { get; set; }
    }
}
