/*
 * Names a storage rule and gives its description.
 */
namespace Priletor.Online.Models
{
    public class StorageRuleModel : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }

    }
}
