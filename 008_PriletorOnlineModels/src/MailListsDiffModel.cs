/*
 * Lists added mail entries as full MailModels and removed ones as MailBasicModels. The constructor
 * starts both as empty lists, so neither is null unless reassigned.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class MailListsDiffModel
    {
        public MailListsDiffModel()
        {
            Added = new List<MailModel>();
            Removed = new List<MailBasicModel>();
        }

        public IEnumerable<MailModel> Added { get; set; }
        public IEnumerable<MailBasicModel> Removed { get; set; }
    }
}
