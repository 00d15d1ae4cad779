using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provides method to interact with database server info
    /// </summary>
    public interface IDbInfoQueries
    {
        /// <summary>
        /// Gets the database version
        /// </summary>
        /// <returns>Database server version</returns>
        Task<string> GetDbVersion();
    }
}
