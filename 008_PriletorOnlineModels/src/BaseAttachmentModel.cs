/*
 * Defines the attachment fields shared by the derived models: owning object id, type and number,
 * reference name, type and text, description, creation time, attachment and source types, an
 * existence flag and a Total count. AttachmentQueryModel adds the creator's initials, name, photo,
 * image link and current state as flat strings.
 */
using Priletor.Online.Common.Enums;
using System;

namespace Priletor.Online.Models
{
    public class BaseAttachmentModel
    {
        public string ObjId { get; set; }
        public string ObjType { get; set; }
        public int ObjNumb { get; set; }
        public string RefName { get; set; }

        public string RefType { get; set; }

        public string Reference { get; set; }

        public string Description { get; set; }

        public DateTime CreatedOn { get; set; }

        public AttachmentType AttachmentType { get; set; }

        public AttachmentSourceType SourceType { get; set; }

        public bool IsExists {get;set;}

        public int Total { get; set; }
    }

    public class AttachmentQueryModel : BaseAttachmentModel
    {
        public string Initials { get; set; }
        public string UserName { get; set; }
        public string DefaultPhoto { get; set; }
        public string ImageLink { get; set; }
        public string CurrentState { get; set; }
    }
}
