namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle Mail Address.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWMailAddress
    {
        #region Fields

        private string displayName;

        private string address;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWMailAddress"/> class.
        /// </summary>
        public LWMailAddress()
        {
            displayName = String.Empty;
            address = String.Empty;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [DataMember(Order = 0, IsRequired = false)]
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public string Address
        {
            get
            {
                return address;
            }

            set
            {
                address = value;
            }
        }

        #endregion Properties
    }
}
