/*
 * Names an entity and the reason why an operation on it was not available.
 */
namespace Priletor.Online.Models
{
    public class RejectedOperationModel
    {
        public string EntityId { get; set; }

        public string NotAvailableReason { get; set; }
        /// <summary>
        /// This constructor leaves both properties null, while the next one sets them in a single
        /// call.
        /// </summary>
        public RejectedOperationModel() { }
        public RejectedOperationModel(string entityId, string reason)
        {
            EntityId = entityId;
            NotAvailableReason = reason;
        }
    }
}
