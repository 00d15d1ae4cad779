/*
 * Contract for setting the status of one analysis, identified by sample and analysis id.
 */
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAnalysisStatusTransitionsManager
    {
        Task SetAnalysisStatusAsync(string sampleId, string analysisId);
    }
}
