using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A dashboard of one user; UserId -1 marks a built-in dashboard. Tiles holds the tile layout.
    /// Mapped to CIM_Dashboards by DashboardConfiguration.
    /// </summary>
    public class Dashboard
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Tiles { get; set; }
        public bool IsDefault { get; set; }
        public bool IsShared { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
