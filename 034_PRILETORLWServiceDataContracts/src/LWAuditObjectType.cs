/*
 * Names the kind of record an audit entry refers to, from SAMPLE through LOGBATCHDETAILS.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	/// <summary>
	/// Values run without gaps from 0 to 18; since members travel by name, renaming one breaks the
	/// contract even if its number stays.
	/// </summary>
	[DataContract(Namespace="http://priletor.example")]
	public enum LWAuditObjectType
	{
		[EnumMember]
		SAMPLE = 0,
		[EnumMember]
		ANALYSIS = 1,
		[EnumMember]
		ANALYTE = 2,
		[EnumMember]
		LOCATIONCODE = 3,
		[EnumMember]
		SEEDREG = 4,
		[EnumMember]
		SEEDFEE = 5,
		[EnumMember]
		FEEDREG = 6,
		[EnumMember]
		FEEDTONN = 7,
		[EnumMember]
		FERTREG = 8,
		[EnumMember]
		FERTTONN = 9,
		[EnumMember]
		PERMIT = 10,
		[EnumMember]
		DISCHARGE = 11,
		[EnumMember]
		PARAMETER = 12,
		[EnumMember]
		CONTROL = 13,
		[EnumMember]
		DMR_SETUP = 14,
		[EnumMember]
		SAMPLE_COLLECTION_GROUP = 15,
		[EnumMember]
		GROUP = 16,
		[EnumMember]
		COLLECTIONGROUP = 17,
		[EnumMember]
		LOGBATCHDETAILS = 18
	}
}
