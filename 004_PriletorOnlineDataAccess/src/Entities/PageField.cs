/*
 * Joins one page to one field and carries flags for how the page offers that field, plus audit
 * fields. User fields, user filters and view templates refer back to the pair through three
 * collections, which the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A field offered on a page and how the page treats it. Mapped to CIM_PageFields by
    /// PageFieldConfiguration.
    /// </summary>
    public class PageField
    {
        public PageField()
        {
            UserPageFields = new List<UserPageField>();
            UserPageFilters = new List<UserPageFilter>();
            ViewTemplatePageFields = new List<ViewTemplatePageField>();
        }

        public int Id { get; set; }
        /// <summary>
        /// PageId and FieldId together say which field appears on which page; Page and Field are
        /// their navigations.
        /// </summary>
        public int PageId { get; set; }
        public int FieldId { get; set; }
        /// <summary>
        /// Each flag is a separate bool, false on a new instance until set.
        /// </summary>
        public bool IsDefault { get; set; }
        public bool IsDefaultFilter { get; set; }
        public bool IsReadOnly { get; set; }
        public bool CanHavePickList { get; set; }
        public bool CanHaveDefaultPickList { get; set; }
        public bool HideInOptions { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Field Field { get; set; }
        public virtual Page Page { get; set; }

        // Reverse navigation
        public virtual ICollection<UserPageField> UserPageFields { get; set; }
        public virtual ICollection<UserPageFilter> UserPageFilters { get; set; }
        public virtual ICollection<ViewTemplatePageField> ViewTemplatePageFields { get; set; }
    }
}
