/*
 * Adds MlReference and MlReferenceSaved strings to the common mail fields.
 */
namespace Priletor.Online.Models
{
    public class MailBasicModel : MailCommonFields
    {
        public string MlReference { get; set; }

        public string MlReferenceSaved { get; set; }
    }
}
