/*
 * Ranks exception severity from HIGH at zero down to LOW at two.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace="http://priletor.example")]
	public enum ExceptionSeverity
	{
		[EnumMember]
		HIGH = 0,
		[EnumMember]
		MEDIUM = 1,
		[EnumMember]
		LOW = 2
	}
}
