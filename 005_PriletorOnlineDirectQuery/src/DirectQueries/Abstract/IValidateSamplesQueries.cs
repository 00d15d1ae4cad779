/*
 * Reads samples and their special fields for validation. Both methods take a batch of sample ids
 * and can be cancelled through a CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IValidateSamplesQueries
    {
        Task<IEnumerable<ValidateSamplesModel>> GetSamplesAsync(IEnumerable<string> sampleIds,
            IEnumerable<FieldModel> fields, CancellationToken cancellationToken);

        Task<IEnumerable<SpecFieldModel>> GetSpecFieldsAsync(IEnumerable<string> sampleIds, CancellationToken cancellationToken);
    }
}
