/*
 * Sample number key, sampleId, identical to SampleQueryAliases.SAMPNO.
 */
namespace Priletor.Online.Common.Constants
{
    public static class SampleWebNames
    {
        public const string SAMPNO = "sampleId";
    }
}
