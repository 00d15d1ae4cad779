using System.Xml.Linq;


namespace LWRoundOff {
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using Microsoft.Practices.EnterpriseLibrary.Data;

    /// <summary>
    /// Holds the rounding settings for one analyte. It keeps values only and has no rounding logic.
    /// </summary>
    class AnalyteDetail {
        string acode;
        /// <summary>
        /// Gets or sets the analysis.
        /// </summary>
        /// <value>The analysis.</value>
        public string Acode {
            get { return acode; }
            set { acode = value; }
        }


        string analyte;
        /// <summary>
        /// Gets or sets the analyte.
        /// </summary>
        /// <value>The analyte.</value>
        public string Analyte {
            get { return analyte; }
            set { analyte = value; }
        }

        /// <summary>
        /// The detection and quantitation limits are kept as raw strings, with no parsing or
        /// validation, so callers must convert them before comparing numbers.
        /// </summary>
        string aMDL;
        /// <summary>
        /// Gets or sets the a MDL.
        /// </summary>
        /// <value>The a MDL.</value>
        public string AnlMDL {
            get { return aMDL; }
            set { aMDL = value; }
        }
        string aPQL;
        /// <summary>
        /// Gets or sets the A pq.
        /// </summary>
        /// <value>The A pq.</value>
        public string AnlPQL {
            get { return aPQL; }
            set { aPQL = value; }
        }

        /// <summary>
        /// Stays null until assigned, so any reader of Ranges must handle the case where no ranges
        /// were loaded.
        /// </summary>
        XElement ranges = null;
        /// <summary>
        /// Gets or sets the ranges.
        /// </summary>
        /// <value>The ranges.</value>
        public XElement Ranges {
            get { return ranges; }
            set { ranges = value; }
        }

        /// <summary>
        /// Defaults to 0, and the setter accepts any int, including negative values, without
        /// checking.
        /// </summary>
        int analysisRoundingFigures;
        /// <summary>
        /// Gets or sets the analysis rounding figures.
        /// </summary>
        /// <value>The analysis rounding figures.</value>
        public int AnalysisRoundingFigures {
            get { return analysisRoundingFigures; }
            set { analysisRoundingFigures = value; }
        }

        /// <summary>
        /// Both rounding flags default to false, and nothing here stops IsSigFigRounding and
        /// IsUseRanges from being true together.
        /// </summary>
        bool isSigFigRounding = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is sig fig rounding.
        /// </summary>
        /// <value><c>true</c> if this instance is sig fig rounding; otherwise, <c>false</c>.</value>
        public bool IsSigFigRounding {
            get { return isSigFigRounding; }
            set { isSigFigRounding = value; }
        }

        bool isUseRanges = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is use ranges.
        /// </summary>
        /// <value><c>true</c> if this instance is use ranges; otherwise, <c>false</c>.</value>
        public bool IsUseRanges {
            get { return isUseRanges; }
            set { isUseRanges = value; }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so reading XVal before it is set never
        /// yields null.
        /// </summary>
        string xVal = string.Empty;

        public string XVal {
            get { return xVal; }
            set { xVal = value; }
        }
    }
}
