/*
 * Extends the common mail fields with document type, address type, modifying user and modification
 * time.
 */
using System;

namespace Priletor.Online.Models
{
    public class MailMiddleCommonFields : MailCommonFields
    {
        public string DocType { get; set; }

        public string AddrType { get; set; }

        public string ModUser { get; set; }

        public DateTime ModDate { get; set; }
    }
}
