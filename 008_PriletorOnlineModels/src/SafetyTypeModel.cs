/*
 * Names a safety type and gives its description.
 */
namespace Priletor.Online.Models
{
    public class SafetyTypeModel : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
