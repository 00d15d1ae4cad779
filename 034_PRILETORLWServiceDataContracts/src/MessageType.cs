/*
 * Names a message's kind, from EMAIL and DESKTOP through REPORT_REQUEST to SCANDAEMON, numbered
 * zero to four.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract]
	public enum MessageType
	{
		[EnumMember]
		EMAIL = 0,

		[EnumMember]
		DESKTOP = 1,

		[EnumMember]
		REPORT_REQUEST = 2,

		[EnumMember]
		TRANSITION_NOTIFICATION = 3,

		[EnumMember]
		SCANDAEMON = 4
	}
}
