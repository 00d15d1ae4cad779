/*
 * Holds a mail reference with its Emails and Total, both stored as strings.
 */
namespace Priletor.Online.Models
{
    public class MailRefs
    {
        public string MlReference { get; set; }

        public string Emails { get; set; }

        public string Total { get; set; }
    }
}
