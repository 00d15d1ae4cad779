/*
 * Declares a bulk sample state change to endState with nullable eSignUserId and allOrNothing,
 * returning the rejected operations.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface ISampleOperationLogic
	{
		Task<IEnumerable<RejectedOperationModel>> SetSampleStateOperation(IEnumerable<string> sampleIds,
			string endState, string reason, int? eSignUserId, bool? allOrNothing);
	}
}
