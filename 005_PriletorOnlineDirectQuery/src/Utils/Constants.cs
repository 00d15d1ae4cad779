/*
 * Shared constants: an object comment key for analyses, and a list of lower-case explorer column
 * names to leave out.
 */
namespace Priletor.Online.DirectQuery.Utils
{
    public static class Constants
    {
        public const string LabObjComment_Analysis = "SAMP_ANALYSIS";

        public static readonly string[] ExplorerColumnsExcluded = new string[]
        {
            "hsec",
            "sample_hsec",
            "sample_rduedate",
            "suserflds_hsec",
            "suserflds_sampno"
        };
    }
}
