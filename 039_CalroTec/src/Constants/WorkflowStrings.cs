/*
 * Internal string constants for the FORCED marker and the Yes and No texts.
 */
namespace CalroTec.Constants
{
    internal static class WorkflowStrings
    {
        public const string FORCED = "FORCED";
        public const string YES = "Yes";
        public const string NO = "No";
    }
}
