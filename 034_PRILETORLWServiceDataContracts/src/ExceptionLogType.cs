/*
 * Classifies where a logged exception came from; EnumMember marks each value, so its name, not its
 * number, crosses the wire.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace="http://priletor.example")]
	public enum ExceptionLogType
	{
		[EnumMember]
		SECURITY = 0,
		[EnumMember]
		DATABASE = 1,
		[EnumMember]
		APPLICATION = 2,
		[EnumMember]
		PLATFORM = 3,
		[EnumMember]
		LICENSE = 4,
		[EnumMember]
		LEGACY_APPLICATION = 5,
		[EnumMember]
		LEGACY_MIDDLETIER = 6,
		[EnumMember]
		DEBUG_MODE = 7
	}
}
