/*
 * Lists lab object kinds: sample, sample analysis and group, numbered zero to two.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace="http://priletor.example")]
	public enum LabObjectType
	{
		[EnumMember]
		SAMPLE = 0,
		[EnumMember]
		SAMP_ANALYSIS = 1,
		[EnumMember]
		GROUP = 2
	}
}
