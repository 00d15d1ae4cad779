/*
 * Holds a user's login request and the service's reply in one serializable object. Callers fill in
 * credentials, database, language, workstation and path settings. IsUserValidated, ErrorMessage,
 * ConnectionString and UserID have private setters and are set together through ValidatedUserData.
 * UserInitials and LDAPUserID are stored uppercase by their setters.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
	[DataContract(Namespace = "http://priletor.example")]
	public class LWUser
	{
		private int _userID;
		private string _userName;
		private string _password;
		private string _databaseName;
		private int _languageID;
		private bool _isUserValidated;
		private string _errorMessage;
		private string _connectionString;
		private string _userInitials;
		private LWDatabaseType _databaseType;
		private string _dataPath;
		private string _exePath;
		private string _userPath;
		private string _tempPath;
		private string _sqcPath;
		private string _sysmgrPassword;
		private int _uniqueUserPathByID;
		private string _workstationID;
		private int _hSec;
		private int _uniqueTempPathByID;
		private string platformServerPath;
		private string ldapUserID;

		/// <summary>
		/// IsRequired makes deserialization fail when UserName, Password or DatabaseName is missing
		/// from the message.
		/// </summary>
		[DataMember(Order = 0, IsRequired = true)]
		public string UserName
		{
			get => _userName;
			set => _userName = value;
		}

		[DataMember(Order = 1, IsRequired = true)]
		public string Password
		{
			get => _password;
			set => _password = value;
		}

		[DataMember(Order = 2, IsRequired = true)]
		public string DatabaseName
		{
			get => _databaseName;
			set => _databaseName = value;
		}

		/// <summary>
		/// A LanguageID or HSec of zero is still written, since EmitDefaultValue is true; a zero
		/// UniqueUserPathByID or UniqueTempPathByID is left out.
		/// </summary>
		[DataMember(Order = 3, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(0)]
		public int LanguageID
		{
			get => _languageID;
			set => _languageID = value;
		}

		/// <summary>
		/// A false value is omitted from the message, and the receiver reads the missing element as
		/// false.
		/// </summary>
		[DataMember(Order = 4, IsRequired = false, EmitDefaultValue = false)]
		public bool IsUserValidated
		{
			get => _isUserValidated;
			private set => _isUserValidated = value;
		}

		[DataMember(Order = 5, IsRequired = false, EmitDefaultValue = false)]
		public string ErrorMessage
		{
			get => _errorMessage;
			private set => _errorMessage = value;
		}

		/// <summary>
		/// UserID shares Order 8 with DataPath, and this member shares 9 with ExePath; equal orders
		/// are written alphabetically, giving DataPath, UserID, ConnectionString, ExePath.
		/// </summary>
		[DataMember(Order = 9, IsRequired = false, EmitDefaultValue = false)]
		public string ConnectionString
		{
			get => _connectionString;
			private set => _connectionString = value;
		}

		[DataMember(Order = 8, IsRequired = false, EmitDefaultValue = false)]
		public int UserID
		{
			get => _userID;
			private set => _userID = value;
		}

		/// <summary>
		/// Ensures that no matter how the input arrives it is saved as uppercase data
		/// </summary>
		[DataMember(Order = 6, IsRequired = false, EmitDefaultValue = false)]
		public string UserInitials
		{
			get => _userInitials;
			// Null and empty are stored unchanged; other text is uppercased with invariant rules,
			// so "jd" becomes "JD" under any culture, and received values pass through here too.
			set => _userInitials = string.IsNullOrEmpty(value) ? value : value.ToUpperInvariant();
		}

		[DataMember(Order = 7, IsRequired = false, EmitDefaultValue = false)]
		public LWDatabaseType DatabaseType
		{
			get => _databaseType;
			set => _databaseType = value;
		}

		[DataMember(Order = 8, IsRequired = false, EmitDefaultValue = false)]
		public string DataPath
		{
			get => _dataPath;
			set => _dataPath = value;
		}

		[DataMember(Order = 9, IsRequired = false, EmitDefaultValue = false)]
		public string ExePath
		{
			get => _exePath;
			set => _exePath = value;
		}

		[DataMember(Order = 10, IsRequired = false, EmitDefaultValue = false)]
		public string UserPath
		{
			get => _userPath;
			set => _userPath = value;
		}

		[DataMember(Order = 11, IsRequired = false, EmitDefaultValue = false)]
		public string TempPath
		{
			get => _tempPath;
			set => _tempPath = value;
		}

		[DataMember(Order = 12, IsRequired = false, EmitDefaultValue = false)]
		public string SQCPath
		{
			get => _sqcPath;
			set => _sqcPath = value;
		}

		[DataMember(Order = 13, IsRequired = false, EmitDefaultValue = false)]
		[DefaultValue(0)]
		public int UniqueUserPathByID
		{
			get => _uniqueUserPathByID;
			set => _uniqueUserPathByID = value;
		}

		[DataMember(Order = 14, IsRequired = false, EmitDefaultValue = false)]
		public string SysmgrPassword
		{
			get => _sysmgrPassword;
			set => _sysmgrPassword = value;
		}

		[DataMember(Order = 15, IsRequired = false, EmitDefaultValue = false)]
		public string WorkstationID
		{
			get => _workstationID;
			set => _workstationID = value;
		}

		[DataMember(Order = 16, IsRequired = false, EmitDefaultValue = true)]
		[DefaultValue(0)]
		public int HSec
		{
			get => _hSec;
			set => _hSec = value;
		}

		[DataMember(Order = 17, IsRequired = false, EmitDefaultValue = false)]
		[DefaultValue(0)]
		public int UniqueTempPathByID
		{
			get => _uniqueTempPathByID;
			set => _uniqueTempPathByID = value;
		}

		/// <summary>
		/// Without EmitDefaultValue set, a null path is still written, as a nil element.
		/// </summary>
		[DataMember(Order = 18, IsRequired = false)]
		public string PlatformServerPath
		{
			get => platformServerPath;
			set => platformServerPath = value;
		}

		/// <summary>
		/// Ensures that no matter how the input arrives it is saved as uppercase data
		/// </summary>
		[DataMember(Order = 19, IsRequired = false, EmitDefaultValue = false)]
		public string LDAPUserID
		{
			get => ldapUserID;
			// Same rule as UserInitials: null or empty is kept as given, and other text is
			// uppercased invariantly.
			set => ldapUserID = string.IsNullOrEmpty(value) ? value : value.ToUpperInvariant();
		}

		/// <summary>
		/// DataContractSerializer does not call this constructor, so on a received object any
		/// absent optional string stays null; only objects made with new start empty. DatabaseType
		/// and HSec are never set here and stay at zero, which for DatabaseType is SQLServer.
		/// </summary>
		public LWUser()
		{
			UserName = string.Empty;
			Password = string.Empty;
			DatabaseName = string.Empty;
			LanguageID = 0;
			IsUserValidated = false;
			ErrorMessage = string.Empty;
			ConnectionString = string.Empty;
			UserInitials = string.Empty;
			_dataPath = string.Empty;
			_exePath = string.Empty;
			_userPath = string.Empty;
			_tempPath = string.Empty;
			_sqcPath = string.Empty;
			_sysmgrPassword = string.Empty;
			_uniqueUserPathByID = 0;
			_workstationID = string.Empty;
			_uniqueTempPathByID = 0;
			PlatformServerPath = string.Empty;
			LDAPUserID = string.Empty;
		}

		/// <summary>
		/// Stores the validation outcome in one call and is the only public way to set these four
		/// properties; each argument is kept as given, so a null errorMsg or connectionString
		/// replaces the empty string from the constructor.
		/// </summary>
		public void ValidatedUserData(bool isUserValid,
									string errorMsg,
									int userID,
									string connectionString)
		{
			IsUserValidated = isUserValid;
			ErrorMessage = errorMsg;
			ConnectionString = connectionString;
			UserID = userID;
		}
	}
}
