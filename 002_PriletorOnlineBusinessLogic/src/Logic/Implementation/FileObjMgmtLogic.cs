/*
 * Thin wrapper over the file object management queries. Each method awaits one query and returns
 * its result unchanged, with no state but the query object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.FileModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class FileObjMgmtLogic : IFileObjMgmtLogic
    {
        private readonly IFileObjMgmtQueries _fileObjMgmtQueries;

        public FileObjMgmtLogic(IFileObjMgmtQueries fileObjMgmtQueries)
        {
            _fileObjMgmtQueries = fileObjMgmtQueries;
        }

        public async Task<IEnumerable<FileObjMgmtModel>> GetFilesAsync(FileObjMgmtFilterModel filter)
        {
            return await _fileObjMgmtQueries.GetFilesAsync(filter);
        }

        /// <summary>
        /// The report type is passed through as given, and the query decides which files match it.
        /// </summary>
        public async Task<IEnumerable<FileObjMgmtModel>> GetObjectPublisherCrystalReportsAsync(CrystalReportTypes reportType)
        {
            return await _fileObjMgmtQueries.GetObjectPublisherCrystalReportsAsync(reportType);
        }
    }
}
