namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle Language Information.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWLanguage
    {
        #region Fields

        private int languageID;

        private string languageName;

        private string description;

        private string culture;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance for the <see cref="LWLanguage"/> class.
        /// </summary>
        public LWLanguage()
        {
            languageID = 0;
            languageName = String.Empty;
            description = String.Empty;
            culture = String.Empty;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the language ID.
        /// </summary>
        [DataMember(Order = 0)]
        public int LanguageID
        {
            get
            {
                return languageID;
            }

            set
            {
                languageID = value;
            }
        }

        /// <summary>
        /// Gets or sets the language name.
        /// </summary>
        [DataMember(Order = 1)]
        public string LanguageName
        {
            get
            {
                return languageName;
            }

            set
            {
                languageName = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        [DataMember(Order = 2)]
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        [DataMember(Order = 3)]
        public string Culture
        {
            get
            {
                return culture;
            }

            set
            {
                culture = value;
            }
        }

        #endregion Properties
    }
}
