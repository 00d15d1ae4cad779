/*
 * Reports whether a message was serviced, unserviced or partly serviced.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract]
	public enum MessageStatus
	{
		[EnumMember]
		SERVICED = 0,
		[EnumMember]
		UNSERVICED = 1,
		[EnumMember]
		PARTIAL = 2
	}
}
