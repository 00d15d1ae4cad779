/*
 * Holds one numbered comment on an object identified by ObjectId and ObjectType, with its text,
 * the modifying user, the modification time and an Hsec value.
 */
using System;

namespace Priletor.Online.Models
{
    public class LabObjCommentModel
    {
        public string ObjectId { get; set; }

        public string ObjectType { get; set; }

        public int CommentNumber { get; set; }

        public string CommentText { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedUser { get; set; }

        public long Hsec { get; set; }
    }
}
