/*
 * Extends LabObjCommentModel with three strings for the modifying user's current state, photo and
 * link.
 */
namespace Priletor.Online.Models
{
    public class CommentUserInfo : LabObjCommentModel
    {
        public string ModUserCurrentState { get; set; }

        public string ModUserPhoto { get; set; }

        public string ModUserLink { get; set; }
    }
}
