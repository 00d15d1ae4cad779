namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle errors.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWError
    {
        #region Fields

        private int _errorID;

        private string _errorMessage;

        private string _applicationName;

        private string _assemblyName;

        private string _assemblyVersion;

        private string _className;

        private string _methodName;

        private string _detail1;

        private string _detail2;

        private string _workstationId;

        private string _userName;

        private int _userID;

        private DateTime _errorDateTime;

        private ExceptionSeverity _exceptionSeverity;

        private ExceptionLogType _exceptionLogType;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWError"/> class.
        /// </summary>
        public LWError()
        {
            this.ErrorMessage = string.Empty;
            this.ApplicationName = string.Empty;
            this.AssemblyName = string.Empty;
            this.AssemblyVersion = string.Empty;
            this.ClassName = string.Empty;
            this.MethodName = string.Empty;
            this.Detail1 = string.Empty;
            this.Detail2 = string.Empty;
            this.UserName = string.Empty;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the error ID.
        /// </summary>
        [DataMember(Order = 0)]
        public int ErrorID
        {
            get
            {
                return this._errorID;
            }

            set
            {
                this._errorID = value;
            }
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        [DataMember(Order = 1)]
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this._errorMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        [DataMember(Order = 2)]
        public string ApplicationName
        {
            get
            {
                return this._applicationName;
            }

            set
            {
                this._applicationName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the assembly.
        /// </summary>
        [DataMember(Order = 3)]
        public string AssemblyName
        {
            get
            {
                return this._assemblyName;
            }

            set
            {
                this._assemblyName = value;
            }
        }

        /// <summary>
        /// Gets or sets the assembly version.
        /// </summary>
        [DataMember(Order = 4)]
        public string AssemblyVersion
        {
            get
            {
                return this._assemblyVersion;
            }

            set
            {
                this._assemblyVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the class.
        /// </summary>
        [DataMember(Order = 5)]
        public string ClassName
        {
            get
            {
                return this._className;
            }

            set
            {
                this._className = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the method.
        /// </summary>
        [DataMember(Order = 6)]
        public string MethodName
        {
            get
            {
                return this._methodName;
            }

            set
            {
                this._methodName = value;
            }
        }

        /// <summary>
        /// Gets or sets the exception severity.
        /// </summary>
        [DataMember(Order = 7)]
        public ExceptionSeverity TheExceptionSeverity
        {
            get
            {
                return this._exceptionSeverity;
            }

            set
            {
                this._exceptionSeverity = value;
            }
        }

        /// <summary>
        /// Gets or sets the exception log type.
        /// </summary>
        [DataMember(Order = 8)]
        public ExceptionLogType TheExceptionLogType
        {
            get
            {
                return this._exceptionLogType;
            }

            set
            {
                this._exceptionLogType = value;
            }
        }

        /// <summary>
        /// Gets or sets the detail1.
        /// </summary>
        [DataMember(Order = 9)]
        public string Detail1
        {
            get
            {
                return this._detail1;
            }

            set
            {
                this._detail1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the detail2.
        /// </summary>
        [DataMember(Order = 10)]
        public string Detail2
        {
            get
            {
                return this._detail2;
            }

            set
            {
                this._detail2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the workstation id.
        /// </summary>
        [DataMember(Order = 11)]
        public string WorkstationId
        {
            get
            {
                return this._workstationId;
            }

            set
            {
                this._workstationId = value;
            }
        }

        /// <summary>
        /// Gets or sets the date/time when the error occurred.
        /// </summary>
        [DataMember(Order = 12)]
        public DateTime ErrorDateTime
        {
            get
            {
                return this._errorDateTime;
            }

            set
            {
                this._errorDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the logged on user.
        /// </summary>
        [DataMember(Order = 13)]
        public string UserName
        {
            get
            {
                return this._userName;
            }

            set
            {
                this._userName = value;
            }
        }

        /// <summary>
        /// Gets or sets the user id of the logged on user.
        /// </summary>
        [DataMember(Order = 14)]
        public int UserID
        {
            get
            {
                return this._userID;
            }

            set
            {
                this._userID = value;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Gets the LW error.
        /// </summary>
        /// <param name="ex">The ex.</param>
        public static LWError GetLWError(Exception ex)
        {
            LWError error = new LWError();
            string assemblyVersion = string.Empty;
            int indexOfVersion = 0;
            int indexOfComma = 0;

            if (ex != null)
            {
                // Get the assemblyname with version
                assemblyVersion = ex.TargetSite.DeclaringType.Assembly.FullName;

                // Get the index of the version string
                indexOfVersion = assemblyVersion.IndexOf(
                    "Version", StringComparison.OrdinalIgnoreCase);

                // Substring to get the assembly version
                assemblyVersion = assemblyVersion.Substring(
                    indexOfVersion + "Version=".Length,
                    assemblyVersion.Length - indexOfVersion - "Version=".Length);

                // Get the index of the comma
                indexOfComma = assemblyVersion.IndexOf(
                    ",", StringComparison.OrdinalIgnoreCase);

                // Substring to get the assembly version
                assemblyVersion = assemblyVersion.Substring(0, indexOfComma);

                // Store all the data in the LWError object
                error._errorMessage = ex.Message;
                error._assemblyName = ex.TargetSite.DeclaringType.Assembly.FullName;
                error._assemblyVersion = assemblyVersion;
                error._className = ex.TargetSite.DeclaringType.Name;
                error._methodName = GetErrorMethodName(ex);
            }

            return error;
        }

        /// <summary>
        /// Gets the name of the error method.
        /// </summary>
        /// <param name="ex">The ex.</param>
        private static string GetErrorMethodName(Exception ex)
        {
            string lsErrorMethodName = string.Empty;
            string lsEachErrorMethodName = string.Empty;
            string[] lsArrMethodNameList = { "at " };

            try
            {
                string[] lsListErrorMethodName = ex.StackTrace.Trim()
                                                    .Split(lsArrMethodNameList, StringSplitOptions.RemoveEmptyEntries);
                if (lsListErrorMethodName.Length > 0)
                {
                    for (int i = lsListErrorMethodName.Length - 1; i >= 0; i--)
                    {
                        lsEachErrorMethodName = lsListErrorMethodName[i]
                            .Substring(0, lsListErrorMethodName[i].IndexOf(" in ", StringComparison.OrdinalIgnoreCase));

                        if (i == lsListErrorMethodName.Length - 1)
                            lsErrorMethodName = lsEachErrorMethodName.Trim().Remove(0, lsEachErrorMethodName.LastIndexOf('.') + 1);
                        else
                            lsErrorMethodName += " -> " + lsEachErrorMethodName.Trim().Remove(0, lsEachErrorMethodName.IndexOf('.') + 1);
                    }
                }
            }
            catch
            {
                return lsErrorMethodName;
            }

            return lsErrorMethodName;
        }

        #endregion Public methods
    }
}
