// Stand-in for the calculation engine's formula evaluator. The formulas (CALCDEFS.CFUNCT over the
// CALCPARAMS input variables, and the workbooks of XLCALCHEAD/XLPARAMS) are evaluated by an engine
// that is not part of this repository; PerformCalculations refuses with NotSupportedException
// rather than report the document as calculated.
namespace LWCalculationEngine
{
    using System;
    using LWSIMCServer;

    public class LWCalculationWrapper
    {
        public void PerformCalculations(SIMC theSIMC)
        {
            throw new NotSupportedException("The calculation engine is not available: formulas cannot be evaluated.");
        }
    }
}
