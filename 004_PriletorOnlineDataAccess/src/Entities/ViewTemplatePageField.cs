/*
 * Entity Framework entity that links a view template to a page field and stores how the field is
 * presented in that template: its picklist, the lock, read-only and required flags, and its order.
 */
using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// How a view template shows a page field. Mapped to CIM_ViewTemplatePageFields by
    /// ViewTemplatePageFieldConfiguration.
    /// </summary>
    public class ViewTemplatePageField
    {
        public int Id { get; set; }
        public int ViewTemplateId { get; set; }
        public int PageFieldId { get; set; }
        public string Picklist { get; set; }
        public bool UseDefaultPicklist { get; set; }
        /// <summary>
        /// LockPicklist, IsReadOnly, IsRequired and OrderNumber are nullable while
        /// UseDefaultPicklist and IsLocked are not, so only the former can be left unset.
        /// </summary>
        public bool? LockPicklist { get; set; }
        public bool? IsReadOnly { get; set; }
        public bool IsLocked { get; set; }
        public int? OrderNumber { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
        public bool? IsRequired { get; set; }

        // Foreign keys
        public virtual PageField PageField { get; set; }
        public virtual ViewTemplate ViewTemplate { get; set; }
    }
}
