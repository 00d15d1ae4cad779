/*
 * Numbered event codes: data-service events in the 1000s, calculation-engine errors in the 2000s.
 */
namespace Priletor.Online.Common.Enums
{
	public enum EventType : int
	{
		NotAssigned = 0,
		DataService_FirstRun = 1001,
		DataService_JobRun = 1002,
		DataService_JobsRegistration = 1003,
		CalculationEngine_Error = 2001

	}
}
