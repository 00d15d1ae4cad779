/*
 * Names a warning type and gives its description.
 */
namespace Priletor.Online.Models
{
    public class WarningTypeModel : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }

    }
}
