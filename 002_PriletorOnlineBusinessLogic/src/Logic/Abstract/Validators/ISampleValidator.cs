using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Validators
{
    /// <summary>
    /// Validates one sample of a save together with its analyses.
    /// </summary>
    public interface ISampleValidator<TAnl, TRes, TSpec> : IValidator<TotalSampleModel<TAnl, TRes, TSpec>>
        where TAnl : TotalAnalysisModel<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
    }
}
