using Priletor.Online.Common.Enums;
using Priletor.Online.Models.FileModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Read-only contract over FILE_OBJ_MGMT records.
    /// </summary>
    public interface IFileObjMgmtQueries
    {
        /// <summary>
        /// Retrieves list of FileObjMgmt records from FILE_OBJ_MGMT
        /// </summary>
        /// <param name="filter">Filters</param>
        /// <returns>List of FileObjMgmt</returns>
        Task<IEnumerable<FileObjMgmtModel>> GetFilesAsync(FileObjMgmtFilterModel filter);

        /// <summary>
        /// gets crystal report paths from database
        /// </summary>
        /// <param name="reportType">type of report</param>
        /// <returns>Task with report paths</returns>
        Task<IEnumerable<FileObjMgmtModel>> GetObjectPublisherCrystalReportsAsync(CrystalReportTypes reportType);
    }
}
