/*
 * Adds to the base CollectionGroupSample contract a lookup by a string sample id.
 */
using Priletor.Online.DataAccess.Entities;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface ICollectionGroupSampleRepository : IBaseRep<CollectionGroupSample>

    {
        Task<CollectionGroupSample> GetBySampleId(string sampleId);
    }
}
