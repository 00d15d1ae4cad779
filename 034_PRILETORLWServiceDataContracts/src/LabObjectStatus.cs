/*
 * Marks what change applies to a lab object: none, new, modified or deleted.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract]
	public enum LabObjectStatus
	{
		[EnumMember]
		NOCHANGE = 0,
		[EnumMember]
		NEW = 1,
		[EnumMember]
		MODIFY = 2,
		[EnumMember]
		DELETE = 3 
	}
}
