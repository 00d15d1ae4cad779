/*
 * Holds the object id, object type, ObjNumb and email address that MailBasicModel and
 * MailMiddleCommonFields build on.
 */
namespace Priletor.Online.Models
{
    public class MailCommonFields
    {
        public string ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string ObjNumb { get; set; }

        public string EmailAddress { get; set; }
    }
}
