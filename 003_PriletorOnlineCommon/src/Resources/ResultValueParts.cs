namespace Priletor.Online.Common.Resources
{
    /// <summary>
    /// Names of the parts of a result value (RESULT.RESULTPART). MEAN_AVG is the part that holds
    /// the reported result of a replicate set.
    /// </summary>
    public static class ResultValueParts
    {
        public const string MEAN_AVG = "MEAN_AVG";
    }
}
