/*
 * Reports every sample number as having no pending test.
 */
namespace LWPlatform
{
    class CustomSampleRules
    {
        public bool CustomSampHasNoPendingTest(string SampleNo)
        {
            return true;
        }
    }
}
