/*
 * Bundles the inputs of a mail query: the object type and id, one reference or a list of them,
 * mails to include or exclude, and a string-to-string filter dictionary.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class MailRequestModel
    {
        public string ObjectType { get; set; }

        public IEnumerable<string> MlReferencesList { get; set; }

        public string MlReference { get; set; }

        public IEnumerable<MailBasicModel> ExcludedMails { get; set; }

        public IEnumerable<MailBasicModel> IncludedMails { get; set; }

        public IDictionary<string, string> FilterDictionary { get; set; }

        public string ObjectId { get; set; }
    }
}
