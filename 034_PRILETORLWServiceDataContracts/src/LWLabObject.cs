namespace PRILETOR.LWServiceDataContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a LW Lab Object
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWLabObject
    {
        #region Fields

        private string objID;

        private LabObjectType objTYPE;

        private int objNUMB;

        private string objDescr;

        private string objSpec;

        private System.DateTime modDate;

        private string modUser;

        private LabObjectStatus objStatus;

        private LabObjectAssociationType theLabObjAssociationType;

        private List<byte> labObjectData;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWLabObject"/> class.
        /// </summary>
        public LWLabObject()
        {
            this.labObjectData = new List<byte>();
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the OBJID
        /// </summary>
        [DataMember(Order = 0)]
        public string OBJID
        {
            get
            {
                return this.objID;
            }

            set
            {
                this.objID = value;
            }
        }

        /// <summary>
        /// Gets or sets the Object Type
        /// </summary>
        [DataMember(Order = 1)]
        public LabObjectType OBJTYPE
        {
            get
            {
                return this.objTYPE;
            }

            set
            {
                this.objTYPE = value;
            }
        }

        /// <summary>
        /// Gets or sets the Object Number
        /// </summary>
        [DataMember(Order = 2)]
        public int OBJNUMB
        {
            get
            {
                return this.objNUMB;
            }

            set
            {
                this.objNUMB = value;
            }
        }

        /// <summary>
        /// Gets or sets the Object Description.
        /// </summary>
        [DataMember(Order = 3)]
        public string OBJDESCR
        {
            get
            {
                return this.objDescr;
            }

            set
            {
                this.objDescr = value;
            }
        }

        /// <summary>
        /// Gets or sets the Object Spec.
        /// </summary>
        [DataMember(Order = 4)]
        public string OBJSPEC
        {
            get
            {
                return this.objSpec;
            }

            set
            {
                this.objSpec = value;
            }
        }

        /// <summary>
        /// Gets or sets the Modified Date
        /// </summary>
        [DataMember(Order = 5)]
        public System.DateTime MODDATE
        {
            get
            {
                return this.modDate;
            }

            set
            {
                this.modDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the Modified User
        /// </summary>
        [DataMember(Order = 6)]
        public string MODUSER
        {
            get
            {
                return this.modUser;
            }

            set
            {
                this.modUser = value;
            }
        }

        /// <summary>
        /// Gets or sets the Object Status
        /// </summary>
        [DataMember(Order = 7)]
        public LabObjectStatus OBJSTATUS
        {
            get
            {
                return this.objStatus;
            }

            set
            {
                this.objStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets the The Lab Object Association Type
        /// </summary>
        [DataMember(Order = 8)]
        public LabObjectAssociationType TheLabObjAssociationType
        {
            get
            {
                return this.theLabObjAssociationType;
            }

            set
            {
                this.theLabObjAssociationType = value;
            }
        }

        /// <summary>
        /// Gets the LabObjectData
        /// </summary>
        public IList<byte> LabObjectData
        {
            get
            {
                return this.labObjectData;
            }
        }

        /// <summary>
        /// Initialize labObjectData using List constructor.
        /// </summary>
        public void InitializeLabObjectData()
        {
            if (this.labObjectData == null)
            {
                this.labObjectData = new List<byte>();
            }
        }

        #endregion Properties
    }
}
