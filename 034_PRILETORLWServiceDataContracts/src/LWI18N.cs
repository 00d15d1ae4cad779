namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle I18N data.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWI18N
    {
        #region Fields

        private int stringID;

        private int langID;

        private string localText;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWI18N"/> class.
        /// </summary>
        public LWI18N()
        {
            stringID = 0;
            langID = 0;
            localText = String.Empty;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the string ID.
        /// </summary>
        [DataMember(Order = 0)]
        public int StringID
        {
            get
            {
                return stringID;
            }

            set
            {
                stringID = value;
            }
        }

        /// <summary>
        /// Gets or sets the language ID.
        /// </summary>
        [DataMember(Order = 1)]
        public int LanguageID
        {
            get
            {
                return langID;
            }

            set
            {
                langID = value;
            }
        }

        /// <summary>
        /// Gets or sets the local text.
        /// </summary>
        [DataMember(Order = 2)]
        public string LocalText
        {
            get
            {
                return localText;
            }

            set
            {
                localText = value;
            }
        }

        #endregion Properties
    }
}
