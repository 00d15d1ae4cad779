using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Links an inventory to one uploaded document of a given document type.
    /// </summary>
    public class InventoryUploadModel : BaseModel, IEntityUpload
    {
        public int InventoryId { get; set; }
        public int DocumentTypeId { get; set; }
        public DocumentTypeModel DocumentType { get; set; }
        public int UploadId { get; set; }
        public UploadModel Upload { get; set; }
        public int OrderNumber { get; set; }

        /// <summary>
        /// Alias for InventoryId, the parent of the link in the generic upload handling.
        /// </summary>
        public int ParentId
        {
            get => InventoryId;
            set => InventoryId = value;
        }
    }
}
