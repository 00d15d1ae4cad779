/*
 * Attaches an upload to a product as a document with a type and an order number.
 */
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.Models
{
    public class ProductDocumentModel : BaseModel, IEntityUpload
    {
        public int ProductId { get; set; }
        public int DocumentTypeId { get; set; }
        public DocumentTypeModel DocumentType { get; set; }
        public int UploadId { get; set; }
        public UploadModel Upload { get; set; }
        public int OrderNumber { get; set; }

        /// <summary>
        /// Both accessors forward to ProductId, so the two names always hold one value; setting
        /// ParentId to 7 makes ProductId 7.
        /// </summary>
        public int ParentId
        {
            get => ProductId;
            set => ProductId = value;
        }
    }
}
