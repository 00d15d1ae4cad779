namespace LWRoundOff
{
    /// <summary>
    /// The system rounding and replacement settings. LWRoundOffCalculation.LoadDefaultSettings
    /// fills the eight SYSMGR options; the rounding method and its default figures are read but
    /// loaded by nobody, so they keep their defaults (none, 0) unless a caller sets them.
    /// </summary>
    public class LWRoundOffSettings
    {
        public char DEFAULT_ROUNDING_STYLE { get; set; }
        public bool DEFAULT_REPLACE_BDL { get; set; }
        public string DEFAULT_BDL_REPLACE_VALUE { get; set; } = string.Empty;
        public bool DEFAULT_REPLACE_ND { get; set; }
        public string DEFAULT_ND_REPLACE_VALUE { get; set; } = string.Empty;
        public bool ROUND_MANUAL_RESULTS { get; set; }
        public bool ROUND_CALCULATED_RESULTS { get; set; }
        public bool ROUND_IMPORTED_RESULTS { get; set; }
        public char DEFAULT_ROUNDING_METHOD { get; set; }
        public int DEFAULT_ROUNDING_SIGFIGS { get; set; }
        public int DEFAULT_ROUNDING_DECIMALS { get; set; }
    }
}
