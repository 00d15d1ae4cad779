/*
 * Holds one embedded SQL query: its name, its statement text, whether it targets external data,
 * and that source's connection string. The string setters ignore null and trim their input, so
 * each value keeps its previous content when null is assigned.
 */
using LWPlatform;

namespace LWDocDataProvider
{
    public class DMEmbeddedSQL
    {
        private string queryName;
        public string QueryName
        {
            get { return queryName; }
            set
            {
                // Names are stored trimmed and upper-cased with the invariant culture, so "
                // myQuery " becomes "MYQUERY".
                if (value != null) queryName = value.Trim().ToUpperInvariant();
            }
        }


        private string queryStatement;
        public string QueryStatement
        {
            get { return queryStatement; }
            set
            {
                // The statement is only trimmed; its case is kept as given.
                if (value != null) queryStatement = value.Trim();
            }
        }

        private bool isExternalData;
        public bool IsExternalData
        {
            get { return isExternalData; }
            set { isExternalData = value; }
        }

        private string externalConnectStr;
        public string ExternalConnectStr
        {
            get { return externalConnectStr; }
            set
            {
                if (value != null) externalConnectStr = value.Trim();
            }
        }
        /// <summary>
        /// Strings start empty and null assignments are ignored, so these getters never return
        /// null.
        /// </summary>
        public DMEmbeddedSQL()
        {
            queryName = "";
            queryStatement = "";
            isExternalData = false;
            externalConnectStr = "";
        }
    }
}
