using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Validators
{
    /// <summary>
    /// Validates one analysis of a save together with its results.
    /// </summary>
    public interface IAnalysisValidator<TRes, TSpec> : IValidator<TotalAnalysisModel<TRes, TSpec>>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
    }
}
