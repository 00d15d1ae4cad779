namespace PRILETOR.LWServiceDataContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle option codes.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWOptionCodes
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWOptionCodes"/> class.
        /// </summary>
        public LWOptionCodes()
        {
            OptionCode = string.Empty;
            ExpiryDate = string.Empty;
            HasLicense = string.Empty;
            LicenseCout = 0;
        }
        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the option code.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        public string OptionCode { get; set; }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public string ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has license.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public string HasLicense { get; set; }

        /// <summary>
        /// Gets or sets the license cout.
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        public int LicenseCout { get; set; }

        #endregion Properties
    }
}
