using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Validators
{
    /// <summary>
    /// The sample validator of sample login.
    /// </summary>
    public interface ISampleLoginValidator : ISampleValidator<LoginAnalysisModel, LoginResultModel, LoginSpecModel>
    {
    }
}
