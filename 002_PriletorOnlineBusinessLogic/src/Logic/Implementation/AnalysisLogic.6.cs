using Priletor.Online.BusinessLogic.Logic.Abstract;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class AnalysisLogic : IAnalysisLogic
    {
    }
}
