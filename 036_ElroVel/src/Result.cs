/*
 * Holds one spec violation found for a sample result. The analyte name is kept with its quotes
 * doubled and handed back with them undoubled.
 */
namespace ElroVel
{
    public class Result
    {
        private string sAMPNO;
        public string SAMPNO
        {
            get { return sAMPNO; }
            set { sAMPNO = value; }
        }
        private string aCODE;
        public string ACODE
        {
            get { return aCODE; }
            set { aCODE = value; }
        }
        private string aNALYTE;
        public string ANALYTE
        {
            // Undoes the quote doubling on read: a value set as a'b is stored as a''b and read
            // back as a'b. A null value is read back as an empty string.
            get { return DataFunctions.RemoveSingleQuotesReplace4SQL(aNALYTE); }
            set { aNALYTE = DataFunctions.FixSingleQuotes4SQL(value); }
        }
        private string rESULT;
        public string RESULT
        {
            get { return rESULT; }
            set { rESULT = value; }
        }
        private string vIOLVALUE;
        public string VIOLVALUE
        {
            get { return vIOLVALUE; }
            set { vIOLVALUE = value; }
        }
        private int vIOLTYPE;
        public int VIOLTYPE
        {
            get { return vIOLTYPE; }
            set { vIOLTYPE = value; }
        }
        /// <summary>
        /// Starts at Severity.L until a validator sets it.
        /// </summary>
        private ValidateSampleSpecs.Severity enumSeverity = ValidateSampleSpecs.Severity.L;
        public ValidateSampleSpecs.Severity EnumSeverity
        {
            get { return enumSeverity; }
            set { enumSeverity = value; }
        }
    }
}
