/*
 * Declares asynchronous validation of a batch model against a batch config, yielding a boolean.
 */
using System.Threading.Tasks;
using Priletor.Online.Models.BatchesModels;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Validators
{
public interface IBatchValidator
{
    Task<bool> Validate(LogBatchConfigModel config, LogBatchBaseModel model);
}
}
