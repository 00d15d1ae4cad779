/*
 * Tags the data type of an audited property value. With no namespace given, the contract takes the
 * default one built from the CLR namespace.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract]
	public enum LWAuditPropertyDataType
	{
		[EnumMember]
		STRING = 0,
		[EnumMember]
		CHAR = 1,
		[EnumMember]
		FLOAT = 2,
		[EnumMember]
		DECIMAL = 3,
		[EnumMember]
		INT = 4,
		[EnumMember]
		INT16 = 5,
		[EnumMember]
		INT32 = 6,
		[EnumMember]
		INT64 = 7,
		[EnumMember]
		DATETIME = 8,
		[EnumMember]
		BYTE = 9,
		[EnumMember]
		DATE = 10,
		[EnumMember]
		DOUBLE = 11,
		[EnumMember]
		LONG = 12,
		[EnumMember]
		SINGLE = 13,
		[EnumMember]
		TEXT = 14
	}
}
