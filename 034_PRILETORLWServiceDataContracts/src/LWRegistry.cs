namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle registry entries.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWRegistry
    {
        #region Fields

        private string databaseName;

        private LWDatabaseType databaseType;

        private string connectionString;

        private string dataPath;

        private string exePath;

        private string userPath;

        private string tempPath;

        private string sqcPath;

        private int defaultLanguage;

        private bool hideLanguage;

        private string sysmgrPassword;

        private int uniqueUserPathByID;
        
        private int uniqueTempPathByID;

        /// <summary>
        /// Gets or sets the database user name. 
        /// </summary>
        /// <value>
        /// The database user name. 
        /// </value>
        private string dbUserName;

        /// <summary>
        /// Gets or sets the database user password. 
        /// </summary>
        /// <value>
        /// The database user password. 
        /// </value>
        private string dbUserPassword;

        /// <summary>
        /// Gets or sets the authentication type. 
        /// </summary>
        /// <value>
        /// The authentication type. 
        /// </value>
        private string authenticationType;

        /// <summary>
        /// Gets or sets the authentication group.
        /// </summary>
        /// <value>
        /// The authentication group.
        /// </value>
        private string authenticationGroup;

        /// <summary>
        /// Gets or sets the authentication single sign.
        /// </summary>
        /// <value>
        /// The authentication single sign on.
        /// </value>
        private bool authenticationSingleSignOn;

        /// <summary>
        /// Gets or sets the database identification. 
        /// </summary>
        /// <value>
        /// The database identification. 
        /// </value>
        private string dbIdentification;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWRegistry"/> class.
        /// </summary>
        public LWRegistry()
        {
            databaseName = String.Empty;
            connectionString = String.Empty;
            dataPath = String.Empty;
            exePath = String.Empty;
            userPath = String.Empty;
            tempPath = String.Empty;
            sqcPath = String.Empty;
            hideLanguage = false;
            sysmgrPassword = String.Empty;
            uniqueUserPathByID = 0;
            uniqueTempPathByID = 0;
            dbUserName = String.Empty;
            dbUserPassword = String.Empty;
            authenticationType = String.Empty;
            authenticationGroup = String.Empty;
            dbIdentification = String.Empty;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the database name.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        public string DatabaseName
        {
            get
            {
                return databaseName;
            }

            set
            {
                databaseName = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the database.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public LWDatabaseType DatabaseType
        {
            get
            {
                return databaseType;
            }

            set
            {
                databaseType = value;
            }
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }

            set
            {
                connectionString = value;
            }
        }

        /// <summary>
        /// Gets or sets the data path.
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public string DataPath
        {
            get
            {
                return dataPath;
            }

            set
            {
                dataPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the exe path.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public string ExePath
        {
            get
            {
                return exePath;
            }

            set
            {
                exePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the user path.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        public string UserPath
        {
            get
            {
                return userPath;
            }

            set
            {
                userPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the temp path.
        /// </summary>
        [DataMember(Order = 6, IsRequired = false)]
        public string TempPath
        {
            get
            {
                return tempPath;
            }

            set
            {
                tempPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the SQC path.
        /// </summary>
        [DataMember(Order = 7, IsRequired = false)]
        public string SQCPath
        {
            get
            {
                return sqcPath;
            }

            set
            {
                sqcPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        [DataMember(Order = 8, IsRequired = false)]
        public int DefaultLanguage
        {
            get
            {
                return defaultLanguage;
            }

            set
            {
                defaultLanguage = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hide language].
        /// </summary>
        [DataMember(Order = 9, IsRequired = false)]
        public bool HideLanguage
        {
            get
            {
                return hideLanguage;
            }

            set
            {
                hideLanguage = value;
            }
        }

        /// <summary>
        /// Gets or sets the unique user path by ID.
        /// </summary>
        [DataMember(Order = 10, IsRequired = false)]
        public int UniqueUserPathByID
        {
            get
            {
                return uniqueUserPathByID;
            }

            set
            {
                uniqueUserPathByID = value;
            }
        }

        /// <summary>
        /// Gets or sets the unique temporary path by ID.
        /// </summary>
        [DataMember(Order = 11, IsRequired = false)]
        public int UniqueTempPathByID
        {
            get
            {
                return uniqueTempPathByID;
            }

            set
            {
                uniqueTempPathByID = value;
            }
        }

        /// <summary>
        /// Gets or sets the sysmgr password.
        /// </summary>
        [DataMember(Order = 12, IsRequired = false)]
        public string SysmgrPassword
        {
            get
            {
                return sysmgrPassword;
            }

            set
            {
                sysmgrPassword = value;
            }
        }

        /// <summary>
        /// Gets or sets the database user name. 
        /// </summary>
        /// <value>
        /// The database user name. 
        /// </value>
        [DataMember(Order = 13, IsRequired = false)]
        public string DbUserName
        {
            get { return dbUserName; }
            set { dbUserName = value; }
        }

        /// <summary>
        /// Gets or sets the database user password. 
        /// </summary>
        /// <value>
        /// The database user password. 
        /// </value>
        [DataMember(Order = 14, IsRequired = false)]
        public string DbUserPassword
        {
            get { return dbUserPassword; }
            set { dbUserPassword = value; }
        }

        /// <summary>
        /// Gets or sets the authentication type. 
        /// </summary>
        /// <value>
        /// The authentication type. 
        /// </value>
        [DataMember(Order = 15, IsRequired = false)]
        public string AuthenticationType
        {
            get { return authenticationType; }
            set { authenticationType = value; }
        }


        /// <summary>
        /// Gets or sets the authentication group.
        /// </summary>
        /// <value>
        /// The authentication group.
        /// </value>
        [DataMember(Order = 16, IsRequired = false)]
        public string AuthenticationGroup
        {
            get { return authenticationGroup; }
            set { authenticationGroup = value; }
        }

        /// <summary>
        /// Gets or sets the authentication single sign.
        /// </summary>
        /// <value>
        /// The authentication single sign on.
        /// </value>
        [DataMember(Order = 17, IsRequired = false)]
        public bool AuthenticationSingleSignOn
        {
            get { return authenticationSingleSignOn; }
            set { authenticationSingleSignOn = value; }
        }

        /// <summary>
        /// Gets or sets the database identification. 
        /// </summary>
        /// <value>
        /// The database identification. 
        /// </value>
        [DataMember(Order = 18, IsRequired = false)]
        public string DBIdentification
        {
            get { return dbIdentification; }
            set { dbIdentification = value; }
        }

        #endregion Properties
    }
}
