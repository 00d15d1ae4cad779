/*
 * Column names for a sample's number and sign reason, each spelled as its constant.
 */
namespace Priletor.Online.Common.Constants
{
    public static class SampleColumnNames
    {
        public const string SAMPNO = "SAMPNO";
        public const string SIGNREASON = "SIGNREASON";
    }
}
