using System.Runtime.Serialization;

namespace PRILETOR.LWServiceDataContracts
{
    using System.ComponentModel;

    /// <summary>
    /// Represents entry in Audit table
    /// </summary>
    [DataContract]
    public class LWAuditInfo
    {
        #region Fields

        private string objectType;

        private string objectId;

        private string propertyName;

        private string originalValue;

        private string newValue;

        private string userID;

        private string reason;

        private string auditType;

        private LWAuditPropertyDataType dataType;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWAuditInfo"/> class.
        /// </summary>
        public LWAuditInfo()
        {
            this.objectType = string.Empty;
            this.objectId = string.Empty;
            this.propertyName = string.Empty;
            this.originalValue = string.Empty;
            this.newValue = string.Empty;
            this.userID = string.Empty;
            this.reason = "Audited in Silent mode";
            this.auditType = "Silent";
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the name of property which is being audited
        /// </summary>
        [DataMember(Order = 0)]
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }

            set
            {
                this.propertyName = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the object that was being audited
        /// </summary>
        [DataMember(Order = 1)]
        public string ObjectId
        {
            get
            {
                return this.objectId;
            }

            set
            {
                this.objectId = value;
            }
        }

        /// <summary>
        /// Gets or sets the object type of the object that was being audited
        /// </summary>
        [DataMember(Order = 2)]
        public string ObjectType
        {
            get
            {
                return this.objectType;
            }

            set
            {
                this.objectType = value;
            }
        }

        /// <summary>
        /// Gets or sets the original value of the property which is being audited
        /// </summary>
        [DataMember(Order = 3)]
        public string OriginalValue
        {
            get
            {
                return this.originalValue;
            }

            set
            {
                this.originalValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the new value of the property which is being audited
        /// </summary>
        [DataMember(Order = 4)]
        public string NewValue
        {
            get
            {
                return this.newValue;
            }

            set
            {
                this.newValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the Data type of the property which is being audited
        /// </summary>
        [DataMember(Order = 5)]
        public LWAuditPropertyDataType DataType
        {
            get
            {
                return this.dataType;
            }

            set
            {
                this.dataType = value;
            }
        }

        /// <summary>
        /// Gets or sets the userID of the user accessing the audit
        /// </summary>
        [DataMember(Order = 6)]
        public string UserID
        {
            get
            {
                return this.userID;
            }

            set
            {
                this.userID = (value != null) ? value.ToUpperInvariant() : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the reason for the audited operation
        /// </summary>
        [DataMember(Order = 7)]
        public string Reason
        {
            get
            {
                return this.reason;
            }

            set
            {
                this.reason = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the audited passes esignature scrutiny or not
        /// </summary>
        [DataMember(Order = 8)]
        [DefaultValue("Silent")]
        public string AuditType
        {
            get
            {
                return this.auditType;
            }

            set
            {
                this.auditType = value;
            }
        }

        #endregion Properties
    }
}
