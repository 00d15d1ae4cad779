namespace Priletor.Online.Common.Enums
{
	/// <summary>
	/// Members take 0 to 8 in the order written, so a new level put in the middle renumbers every
	/// level after it.
	/// </summary>
	public enum EventLevel : int
	{
		Verbose,
		Debug,
		Information,
		Warning,
		Error,
		Fatal,
		Critical,
		HighSeverity,
		Catastrophic

	}
}
