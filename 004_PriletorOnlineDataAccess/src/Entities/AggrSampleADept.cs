/*
 * Plain data shape linking a sample number to an optional department Id.
 */
namespace Priletor.Online.DataAccess.Entities
{
    using System;
    
    public class AggrSampleADept
    {
        public int Id { get; set; }
        public string Sampno { get; set; }
        public Nullable<int> DepartmentId { get; set; }
    }
}
