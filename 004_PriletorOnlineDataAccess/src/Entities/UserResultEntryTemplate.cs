using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A result entry template available to a user. Mapped to CIM_UserResultEntryTemplates by
    /// UserResultEntryTemplateConfiguration.
    /// </summary>
    public class UserResultEntryTemplate
    {
        public int UserId { get; set; }
        public string TemplateKey { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
    }
}
