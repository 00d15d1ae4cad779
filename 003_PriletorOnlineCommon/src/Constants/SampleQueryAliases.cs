/*
 * Alias for the sample number, sampleId, the same value SampleWebNames uses.
 */
namespace Priletor.Online.Common.Constants
{
    public static class SampleQueryAliases
    {
        public const string SAMPNO = "sampleId";
    }
}
