/*
 * Reads the links between collection groups and samples, adding a lookup by sample number to the
 * base repository.
 */
using System.Data.Entity;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class CollectionGroupSampleRepository : BaseRepository<CollectionGroupSample>, ICollectionGroupSampleRepository
    {
        public CollectionGroupSampleRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
        }

        public async Task<CollectionGroupSample> GetBySampleId(string sampleId)
        {
            // The sampleId argument is compared with SampNo, and the query returns null when
            // nothing matches.
            return await GetContext().CollectionGroupSamples.FirstOrDefaultAsync(cgs =>
                cgs.SampNo == sampleId);
        }
    }
}
