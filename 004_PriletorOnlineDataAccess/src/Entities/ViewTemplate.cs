/*
 * Entity Framework entity for a view template: flags and list settings plus six virtual child
 * collections, each of whose rows carries ViewTemplateId and points back through its own
 * ViewTemplate navigation.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A mobile view template: which analyses, departments, location codes and fields its users see.
    /// Mapped to CIM_ViewTemplates by ViewTemplateConfiguration.
    /// </summary>
    public class ViewTemplate
    {
        public ViewTemplate()
        {
            // The child collections start empty, so children can be added to a new template before
            // it has an Id.
            ViewTemplateAccessRights = new List<ViewTemplateAccessRight>();
            ViewTemplateADepts = new List<ViewTemplateADept>();
            ViewTemplateAnalysesCodes = new List<ViewTemplateAnalysesCode>();
            ViewTemplateLocCodes = new List<ViewTemplateLocCode>();
            ViewTemplateLocOwners = new List<ViewTemplateLocOwner>();
            ViewTemplatePageFields = new List<ViewTemplatePageField>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// AllAnalyses and IsDefault are bool?, so besides true and false they can be null, which
        /// readers must handle as a third case.
        /// </summary>
        public bool? AllAnalyses { get; set; }
        public int AutoColDateSetting { get; set; }
        public string NotColReasonList { get; set; }
        public bool LockNotColPicklist { get; set; }
        /// <summary>
        /// The flags declared as plain bool are false on a new instance until they are set.
        /// </summary>
        public bool EveryoneAccess { get; set; }
        public bool UseAllAnalysesOnSampleLogin { get; set; }
        public bool? IsDefault { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
        public bool AllowSampleCreation { get; set; }
        public bool LimitLocationCodes { get; set; }
        public bool AllowChangingDefaultAnlList { get; set; }
        public bool EnableAttachmentsSync { get; set; }

        // Reverse navigation
        public virtual ICollection<ViewTemplateAccessRight> ViewTemplateAccessRights { get; set; }
        public virtual ICollection<ViewTemplateADept> ViewTemplateADepts { get; set; }
        public virtual ICollection<ViewTemplateAnalysesCode> ViewTemplateAnalysesCodes { get; set; }
        public virtual ICollection<ViewTemplateLocCode> ViewTemplateLocCodes { get; set; }
        public virtual ICollection<ViewTemplateLocOwner> ViewTemplateLocOwners { get; set; }
        public virtual ICollection<ViewTemplatePageField> ViewTemplatePageFields { get; set; }
    }
}
