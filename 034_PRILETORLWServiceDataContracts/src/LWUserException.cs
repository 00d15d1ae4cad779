/*
 * Records a registry problem for one user on one database as four serializable strings.
 */
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace="http://priletor.example")]
	public class LWUserException
	{
		private string userID;
		private string registryException;
		private string databaseName;
		private string registryValue;

		/// <summary>
		/// Only UserID is required; a message without it fails to deserialize, while the other
		/// three may be absent.
		/// </summary>
		[DataMember(Order = 0, IsRequired = true)]
		public string UserID
		{
			get { return userID; }
			set { userID = value; }
		}

		[DataMember(Order = 1, IsRequired = false)]
		public string RegistryException
		{
			get { return registryException; }
			set { registryException = value; }
		}

		[DataMember(Order = 2, IsRequired = false)]
		public string DatabaseName
		{
			get { return databaseName; }
			set { databaseName = value; }
		}

		[DataMember(Order = 3, IsRequired = false)]
		public string RegistryValue
		{
			get { return registryValue; }
			set { registryValue = value; }
		}

		/// <summary>
		/// Starts every field empty; a deserialized object skips this, so an absent optional member
		/// stays null.
		/// </summary>
		public LWUserException()
		{
			userID = string.Empty;
			registryException = string.Empty;
			databaseName = string.Empty;
			registryValue = string.Empty;
		}
	}
}
