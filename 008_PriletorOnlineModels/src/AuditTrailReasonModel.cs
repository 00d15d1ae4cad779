/*
 * Pairs an audit trail reason text with an optional numeric id.
 */
namespace Priletor.Online.Models
{
    public class AuditTrailReasonModel
    {
        public int? Id { get; set; }

        public string Reason { get; set; }
    }
}
