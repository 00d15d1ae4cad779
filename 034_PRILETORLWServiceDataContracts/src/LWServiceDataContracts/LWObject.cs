#define CODE_ANALYSIS

namespace LWServiceDataContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents a priletor object to be used in service calls.  Ensures the object data is flat
    /// rather than a derivation of LWBusinessBase, for cross platform and interop purposes.
    /// Also, to bring it in line with REST-XML limitations.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWObject
    {
        #region Fields

        private Dictionary<string, string> uniqueKeyValuePair;

        private ObjectTYPE objectType;

        private string tableName;

        private string esignComments;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the LWObject class.
        /// </summary>
        public LWObject()
        {
            this.uniqueKeyValuePair = new Dictionary<string, string>();
            this.tableName = string.Empty;
            this.esignComments = string.Empty;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets a Dictionary of key value pairs, this is expected to represent 1 or more columns in the database.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [DataMember(Order = 0)]
        public Dictionary<string, string> UniqueKeyValuePair
        {
            get
            {
                return this.uniqueKeyValuePair;
            }

            set
            {
                this.uniqueKeyValuePair = value;
            }
        }

        /// <summary>
        /// Gets or sets a value stating what the object type is. Used to correctly resolve references to different objects in the system.
        /// </summary>
        [DataMember(Order = 1)]
        public ObjectTYPE ObjectType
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
        /// Gets or sets a value representing the tablename of the object if in case the object is defined in a separate external table.
        /// </summary>
        [DataMember(Order = 2)]
        public string TableName
        {
            get
            {
                return this.tableName;
            }

            set
            {
                this.tableName = value;
            }
        }

        /// <summary>
        /// Gets or sets the comments provided in case of a esigned transaction.
        /// </summary>
        [DataMember(Order = 3)]
        public string ESignComments
        {
            get
            {
                return this.esignComments;
            }

            set
            {
                this.esignComments = value;
            }
        }

        #endregion Properties
    }
}
