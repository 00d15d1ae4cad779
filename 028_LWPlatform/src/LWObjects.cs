/*
 * Abstract base in which every subclass must supply four get-only values: a Hashtable, a type
 * string, a table-name string and a file-object flag.
 */
using System.Windows.Forms;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Collections;


namespace LWPlatform
{   
    public abstract class LWObjects
    {
        
        /// <summary>
        /// Typed as a non-generic Hashtable, so keys and values come back as object and callers
        /// must cast them.
        /// </summary>
        public abstract System.Collections.Hashtable getUniqueKeyValuePair
        {
            get;
        }
        public abstract string getType
        {
            get;
        }
        public abstract string getTableName
        {
            get;
        }
        public abstract bool getIsFileObject
        {

            get;
        }
        /// <summary>
        /// Nested enum, referenced from outside as LWObjects.TYPE; getType returns a string, not
        /// this enum.
        /// </summary>
        public enum TYPE { SAMPLE, REPORTTEMPLATE, ANALYSIS, LOCATIONCODE, NGIICONFIG, QAQCTEMPLATE, INTERFACE, LABEL, SIFORM, WEBEXPREPORTTEMPLATE, WEBSAMPLERECEIPTTEMPLATE, EWORKSHEETTEMPLATE, QAQCBATCH, CHEM_INVENTORY_LABEL, EWORKSHEET };
    }
}
