/*
 * Names the database engine behind an LWUser: SQL Server or Oracle.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract]
	public enum LWDatabaseType
	{
		[EnumMember]
		SQLServer = 0,
		[EnumMember]
		Oracle = 1
	}
}
