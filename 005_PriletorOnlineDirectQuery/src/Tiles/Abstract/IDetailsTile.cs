/*
 * Reads datamart rows as string-keyed dictionaries, and sample groups for a groupBy string. Both
 * methods are async and can be cancelled by token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Abstract
{
    public interface IDetailsTile
    {
        Task<IEnumerable<IDictionary<string, object>>> GetDatamartAsync(CancellationToken cancellationToken);

        Task<IEnumerable<SampleGroupModel>> GetSampleGroupsAsync(string groupBy, CancellationToken cancellationToken);
    }
}
