namespace Priletor.Online.Models.SettingModels
{
    /// <summary>
    /// Represents Analysis Turnarounds Hours
    /// </summary>
    public class AnalysisDueDateOptionModel
    {
        /// <summary>
        /// Hold times are in minutes; null means no value is set for that analysis.
        /// </summary>
        public string ACode { get; set; }

        public int? CHoldMins { get; set; }

        public int? RHoldMins { get; set; }
    }
}
