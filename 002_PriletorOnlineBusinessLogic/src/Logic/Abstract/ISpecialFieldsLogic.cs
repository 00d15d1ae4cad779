/*
 * Declares asynchronous reads of SpecFieldGroupModel groups, filtered by excluded names and a
 * logBatchType, and of SpecFieldDbModel definitions for named groups.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface ISpecialFieldsLogic
	{
		Task<IEnumerable<SpecFieldGroupModel>>
			GetSFGroups(IEnumerable<string> excludedNames, string logBatchType);

		Task<IEnumerable<SpecFieldDbModel>>
			GetDefinedSpecFields(IEnumerable<string> specFieldsGroupNames);
	}
}
