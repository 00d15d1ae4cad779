/*
 * Looks up a sample's location code by its sample number, using a context obtained from the
 * injected factory with the current connection info.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class SampleRepository : ISampleRepository
    {
        private readonly IApplicationContext applicationContext;
        private readonly IContextFactory contextFactory;

        public SampleRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;
            this.contextFactory = contextFactory;
        }

        public async Task<string> GetLocationCode(string id)
        {
            // Projects to only the number and the location code before filtering, so just those
            // two columns are read, and the first match is taken.
            var sample = await contextFactory
                .GetContextOnce(applicationContext.ConnectionInfo)
                .Samples
                .Select(s => new { SampleId = s.Sampno, LocationCode = s.Loccode })
                .FirstOrDefaultAsync(s => s.SampleId == id);

            // Returns null when no sample has that number.
            return sample?.LocationCode;
        }
    }
}
