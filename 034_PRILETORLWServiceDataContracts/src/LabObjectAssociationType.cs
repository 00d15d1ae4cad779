/*
 * Tells whether a related lab object is linked or embedded.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace="http://priletor.example")]
	public enum LabObjectAssociationType
	{
		[EnumMember]
		Linked = 0,
		[EnumMember]
		Embedded = 1
	}
}
