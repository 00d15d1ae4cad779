namespace Priletor.Online.Models.SettingModels
{
    /// <summary>
    /// Login options read from pssched; null members mean the option is not set.
    /// </summary>
    public class PsSheduleCreateOptionsModel
    {
        /// is a field [dbAcl].[pssched].[optLABDEPT]
        public string ElimsLoginDepartmentField { get; set; }

        /// is a field [dbAcl].[pssched].[optLABPRIO]
        public int? LoginPriority { get; set; }

        /// is a field [dbAcl].[pssched].[optLABNAME]
        public string LoginDepartment { get; set; }

        /// is a field [dbAcl].[pssched].[optLABSTAT]
        public string LoginInitialStatus { get; set; }
    }
}
