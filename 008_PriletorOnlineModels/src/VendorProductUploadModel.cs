using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Links a vendor product to one uploaded document of a given document type.
    /// </summary>
    public class VendorProductUploadModel : BaseModel, IEntityUpload
    {
        public int VendorProductId { get; set; }
        public int DocumentTypeId { get; set; }
        public DocumentTypeModel DocumentType { get; set; }
        public int UploadId { get; set; }
        public UploadModel Upload { get; set; }
        public int OrderNumber { get; set; }

        /// <summary>
        /// Alias for VendorProductId, the parent of the link in the generic upload handling.
        /// </summary>
        public int ParentId
        {
            get => VendorProductId;
            set => VendorProductId = value;
        }
    }
}
