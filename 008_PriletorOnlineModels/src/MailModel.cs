/*
 * Extends the referenced mail fields with integer Hsec and Prime values and the modifying user's
 * state, photo and link.
 */
namespace Priletor.Online.Models
{
    public class MailModel : MailMiddleCommonFieldsWithRef
    {
        public int Hsec { get; set; }

        public int Prime { get; set; }

        public string ModUserCurrentState { get; set; }

        public string ModUserPhoto { get; set; }

        public string ModUserLink { get; set; }
    }
}
