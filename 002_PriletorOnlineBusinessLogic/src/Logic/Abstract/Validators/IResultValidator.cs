using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Validators
{
    /// <summary>
    /// Validates one result of a save.
    /// </summary>
    public interface IResultValidator<TSpec> : IValidator<TotalResultModel<TSpec>>
        where TSpec : TotalSpecModel
    {
    }
}
