/*
 * Declares asynchronous file-object lookups: one driven by a filter model, and one returning
 * published Crystal Reports of a given report type.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.FileModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IFileObjMgmtLogic
	{
		Task<IEnumerable<FileObjMgmtModel>> GetFilesAsync(FileObjMgmtFilterModel filter);
		Task<IEnumerable<FileObjMgmtModel>> GetObjectPublisherCrystalReportsAsync(CrystalReportTypes reportType);
	}
}
