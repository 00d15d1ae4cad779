using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An application setting, keyed by Key. Mapped to CIM_Settings by SettingConfiguration.
    /// </summary>
    public class Setting
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
