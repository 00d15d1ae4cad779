/*
 * Adds the creating user to the base attachment fields; a derived batch model adds an IsSpecified
 * flag, filled by a copying constructor.
 */
namespace Priletor.Online.Models
{
    public class AttachmentWithUserModel: BaseAttachmentModel
    {
        public UserModel CreatedBy { get; set; }
    }

    public class AttachmentLogBatchModel : AttachmentWithUserModel
    {
        public bool IsSpecified { get; set; }

        public AttachmentLogBatchModel() { }

        /// <summary>
        /// Copies all twelve BaseAttachmentModel properties plus CreatedBy from model. A property
        /// later added to the base stays at its default unless it is copied here too. A null model
        /// throws NullReferenceException.
        /// </summary>
        public AttachmentLogBatchModel(AttachmentWithUserModel model, bool isSpecified)
        {
            this.ObjNumb = model.ObjNumb;
            this.Description = model.Description;
            this.Reference = model.Reference;
            this.CreatedBy = model.CreatedBy;
            this.ObjId = model.ObjId;
            this.Total = model.Total;
            this.ObjType = model.ObjType;
            this.IsExists = model.IsExists;
            this.CreatedOn = model.CreatedOn;
            this.AttachmentType = model.AttachmentType;
            this.RefName = model.RefName;
            this.RefType = model.RefType;
            this.SourceType = model.SourceType;
            this.IsSpecified = isSpecified;
        }
    }
}
