// Stand-in for the calculation engine's formula evaluator. The formulas (CALCDEFS.CFUNCT over the
// CALCPARAMS input variables, and the workbooks of XLCALCHEAD/XLPARAMS) are evaluated by an engine
// that is not part of this repository; PerformCalculations leaves the results of the document as
// they are, so a recalculation keeps the values it is given.
namespace LWCalculationEngine
{
    using LWSIMCServer;

    public class LWCalculationWrapper
    {
        public void PerformCalculations(SIMC theSIMC)
        {
        }
    }
}
