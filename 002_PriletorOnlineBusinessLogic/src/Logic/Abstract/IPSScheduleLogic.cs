/*
 * Declares asynchronous reads for process-scheduler lists: status names, department names narrowed
 * by a filter model, and priority models.
 */
using Priletor.Online.Models;
using Priletor.Online.Models.ProcessScheduler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IPSScheduleLogic
	{
		Task<IEnumerable<string>> GetPSScheduleStatuses();
		Task<IEnumerable<string>> GetPSScheduleDepartments(PSDeparmentsFilterModel filter);
		Task<IEnumerable<PSPriorityModel>> GetPSPriorities();
	}
}
