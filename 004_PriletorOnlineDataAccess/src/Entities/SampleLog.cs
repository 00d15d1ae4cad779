using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A state change of a sample. Mapped to CIM_SampleLog by SampleLogConfiguration.
    /// </summary>
    public class SampleLog
    {
        public int Id { get; set; }
        public string SampleId { get; set; }
        public string CurrentState { get; set; }
        public DateTime ChangedOn { get; set; }
    }
}
