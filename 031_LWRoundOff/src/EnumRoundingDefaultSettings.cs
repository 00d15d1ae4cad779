namespace LWRoundOff
{
    /// <summary>
    /// The SYSMGROPT names of the settings that LoadDefaultSettings reads.
    /// </summary>
    public enum EnumRoundingDefaultSettings
    {
        DEFAULT_ROUNDING_STYLE,
        DEFAULT_REPLACE_BDL,
        DEFAULT_BDL_REPLACE_VALUE,
        DEFAULT_REPLACE_ND,
        DEFAULT_ND_REPLACE_VALUE,
        ROUND_MANUAL_RESULTS,
        ROUND_CALCULATED_RESULTS,
        ROUND_IMPORTED_RESULTS
    }
}
