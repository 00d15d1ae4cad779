/*
 * Extends BaseModel with a single free-form string Value.
 */
namespace Priletor.Online.Models
{
    public class SARecordModel : BaseModel
    {
        public string Value { get; set; }
    }
}
