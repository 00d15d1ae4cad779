using System.Runtime.Serialization;

namespace LWServiceDataContracts
{
	/// <summary>
	/// This enum sits in the LWServiceDataContracts namespace, not PRILETOR. Its numbers are
	/// independent of LabObjectType and LWAuditObjectType, so do not cast between them.
	/// </summary>
	[DataContract]
	public enum ObjectTYPE
	{
		[EnumMember]
		SAMPLE = 0,

		[EnumMember]
		ANALYSIS = 1,

		[EnumMember]
		LOCATIONCODE = 2,

		[EnumMember]
		NGIICONFIG = 3,

		[EnumMember]
		QAQCTEMPLATE = 4,

		[EnumMember]
		SIFORM = 5,

		[EnumMember]
		WEBEXPREPORTTEMPLATE = 6,

		[EnumMember]
		WEBSAMPLERECEIPTTEMPLATE = 7,

		[EnumMember]
		GROUP = 8
	}
}
