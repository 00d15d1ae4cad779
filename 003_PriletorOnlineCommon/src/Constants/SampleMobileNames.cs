/*
 * Sample number key, with the same value as SampleColumnNames.SAMPNO.
 */
namespace Priletor.Online.Common.Constants
{
    public static class SampleMobileNames
    {
        public const string SAMPNO = "SAMPNO";
    }
}
