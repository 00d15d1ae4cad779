/*
 * Upper-case type strings for four kinds of lab object: sample, sample analysis, location and log
 * batch.
 */
namespace Priletor.Online.Common.Constants
{
    public static class LabObjType
    {
        public const string Sample = "SAMPLE";
        public const string SampAnalysis = "SAMP_ANALYSIS";
        public const string Location = "LOCATION";
        public const string LogBatch = "LOGBATCH";
    }
}
