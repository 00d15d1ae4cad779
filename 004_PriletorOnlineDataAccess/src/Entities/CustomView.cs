using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A saved view of one user; Data holds the serialized view settings. Mapped to CIM_CustomViews by
    /// CustomViewConfiguration.
    /// </summary>
    public class CustomView
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
        public int CustomViewTypeId { get; set; }
        public bool IsLastSearch { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
