/*
 * Holds one specification: the identity fields that tie it to an object, analysis and analyte, the
 * numeric and text limits, and the SPECMASTER attributes (type, description, priority, severity,
 * violation type). SampleSpecs and SpecMaster fill these properties from database rows and read
 * them back to build INSERT statements; the class itself does no database work. Fields start at
 * null or zero, and SampleSpecs treats a null TextValue as marking a numeric spec.
 */
using System;

namespace ElroVel
{
    public class Spec
    {        
        Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection;
        private string specName = null;
        private string specType = null;
        private string uIDesc = null;
        private int priority = 0;
        private string severity = null;

        private int hSec = 0;
        private string acCode = null;
        private string anlName = null;
        private string objectID = null;
        private string resultPart = null;
        /// <summary>
        /// Loaded specs get 0 here when NUMVALUE2 cannot be parsed, so 0 can mean either a stored
        /// zero or an unparseable value.
        /// </summary>
        decimal numValue1 = 0.0M;
        decimal numValue2 = 0.0M;
        private string textValue = null;
        private string sampleno = null;
        /// <summary>
        /// SampleSpecs.LoadSpecs sets this to null for every spec it loads.
        /// </summary>
        private Type specDataType;

        private int specMasterVIOLTYPE = 0;

        public Microsoft.Practices.EnterpriseLibrary.Data.Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }


        public string SpecName
        {
            get { return specName; }
            set { specName = value; }
        }

        public string SpecType
        {
            get { return specType; }
            set { specType = value; }
        }

        public string UIDesc
        {
            get { return uIDesc; }
            set { uIDesc = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public string Severity
        {
            get { return severity; }
            set { severity = value; }
        }

        public int HSec
        {
            get { return hSec; }
            set { hSec = value; }
        }

        public string Acode
        {
            get { return acCode; }
            set { acCode = value; }
        }

        public string AnlName
        {
            get
            {
                // Unlike the other string properties, both the getter and the setter pass the
                // value through DataFunctions helpers rather than storing and returning it
                // unchanged.
                return DataFunctions.RemoveSingleQuotesReplace4SQL(anlName);
            }
            set
            {
                anlName = DataFunctions.FixSingleQuotes4SQL(value);
            }
        }

        public string ObjectID
        {
            get { return objectID; }
            set { objectID = value; }
        }

        public string ResultPart
        {
            get { return resultPart; }
            set { resultPart = value; }
        }

        public decimal NumValue1
        {
            get { return numValue1; }
            set { numValue1 = value; }
        }

        public decimal NumValue2
        {
            get { return numValue2; }
            set { numValue2 = value; }
        }

        public string TextValue
        {
            get { return textValue; }
            set { textValue = value; }
        }

        public string Sampleno
        {
            get { return sampleno; }
            set { sampleno = value; }
        }

        public Type SpecDataType
        {
            get { return specDataType; }
            set { specDataType = value; }
        }

        /// <summary>
        /// Separate from SpecMasterVIOLTYPE; the SPECMASTER load and insert in SpecMaster use only
        /// SpecMasterVIOLTYPE.
        /// </summary>
        public int VIOLTYPE { get; set; }

        public int SpecMasterVIOLTYPE
        {
            get { return specMasterVIOLTYPE; }
            set { specMasterVIOLTYPE = value; }
        }
    }
}
