/*
 * Adds the same four fields as MailMiddleCommonFields, but builds on MailBasicModel so the mail
 * references are included.
 */
using System;

namespace Priletor.Online.Models
{
    public class MailMiddleCommonFieldsWithRef : MailBasicModel
    {
        public string DocType { get; set; }

        public string AddrType { get; set; }

        public string ModUser { get; set; }

        public DateTime ModDate { get; set; }
    }
}
