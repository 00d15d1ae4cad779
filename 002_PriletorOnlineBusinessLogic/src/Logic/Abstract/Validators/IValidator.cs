/*
 * Declares two validations per entity, both taking an isOracle flag: one yields string pairs, the
 * other EntityValidationModel records.
 */
using Priletor.Online.Models;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Validators
{
    public interface IValidator<T>
    {
        IEnumerable<System.Tuple<string, string>> Validate(T entity, bool isOracle);

        IEnumerable<EntityValidationModel> DoValidation(T entity, bool isOracle);
    }
}
