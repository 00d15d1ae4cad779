using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A result entry template available to a user group. Mapped to CIM_GroupResultEntryTemplates by
    /// GroupResultEntryTemplateConfiguration.
    /// </summary>
    public class GroupResultEntryTemplate
    {
        public string GroupName { get; set; }
        public string TemplateKey { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
    }
}
