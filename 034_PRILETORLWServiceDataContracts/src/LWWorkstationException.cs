/*
 * Records a workstation-level registry problem on one database, carrying the workstation ID, an
 * exception code and the registry value.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace="http://priletor.example")]
	public class LWWorkstationException
	{
		private string workstationID;
		private string wsExceptionCode;
		private string databaseName;
		private string wsRegistryValue;

		/// <summary>
		/// WorkstationID is the one required member; deserialization rejects a message that lacks
		/// it.
		/// </summary>
		[DataMember(Order = 0, IsRequired = true)]
		public string WorkstationID
		{
			get { return workstationID; }
			set { workstationID = value; }
		}

		[DataMember(Order = 1, IsRequired = false)]
		public string WSExceptionCode
		{
			get { return wsExceptionCode; }
			set { wsExceptionCode = value; }
		}

		[DataMember(Order = 2, IsRequired = false)]
		public string DatabaseName
		{
			get { return databaseName; }
			set { databaseName = value; }
		}

		[DataMember(Order = 3, IsRequired = false)]
		public string WSRegistryValue
		{
			get { return wsRegistryValue; }
			set { wsRegistryValue = value; }
		}

		/// <summary>
		/// All four fields start empty here, but DataContractSerializer skips constructors, so
		/// received objects keep null for any optional member not sent.
		/// </summary>
		public LWWorkstationException()
		{
			workstationID = string.Empty;
			wsExceptionCode = string.Empty;
			databaseName = string.Empty;
			wsRegistryValue = string.Empty;
		}
	}
}
