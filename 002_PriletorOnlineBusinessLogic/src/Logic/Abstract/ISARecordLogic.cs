/*
 * Declares asynchronous listing, id lookup, update and creation of SARecordModel instances.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface ISARecordLogic
	{
		Task<IEnumerable<SARecordModel>> GetAllAsync();
		Task<SARecordModel> GetByIdAsync(int id);
		Task Update(SARecordModel model);
		Task<SARecordModel> Create(SARecordModel model);
	}
}
