/*
 * Reshapes a flat attachment query row into an attachment model whose creator details sit in a
 * nested UserModel; a null row gives null.
 */
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class AttachmentConverter
    {
        public static AttachmentWithUserModel ToAttachmentWithUserModel(this AttachmentQueryModel model)
        {
            if (model == null) return null;
            // The user columns of the query row move into CreatedBy, with UserName becoming Name
            // and ImageLink becoming Path; the other fields keep their names.
            return new AttachmentWithUserModel
            {
                ObjId = model.ObjId,
                ObjType = model.ObjType,
                ObjNumb = model.ObjNumb,
                RefName = model.RefName,
                RefType = model.RefType,
                Reference = model.Reference,
                Description = model.Description,
                CreatedOn = model.CreatedOn,
                AttachmentType = model.AttachmentType,
                SourceType = model.SourceType,
                IsExists = model.IsExists,
                Total = model.Total,
                CreatedBy = new UserModel
                {
                    Initials = model.Initials,
                    Name = model.UserName,
                    DefaultPhoto = model.DefaultPhoto,
                    Path = model.ImageLink,
                    CurrentState = model.CurrentState
                }
            };
        }
    }
}
