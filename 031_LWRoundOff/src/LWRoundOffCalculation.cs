/*
 * Turns raw result text into display text by rounding it to significant figures or decimal places.
 * It uses per-analyte details from a RoundingCache and system settings read from SYSMGR rows. The
 * main GetFormattedResult path parses the text and asks IsAdHocAnalyte whether the analyte is
 * listed. FormatBDLResult then gets a chance to replace zero, negative or below-MDL values;
 * otherwise a figure count is taken from the first matching Range rule in the analyte's XML and
 * passed to FormatResult, which uses GetFormattedResultForInteger to round whole numbers as text.
 * GetAnalyteDetail writes the rMDL and rPQL fields that FormatBDLResult and ReplaceNDValue read
 * afterwards, so it must run first in each call. LoadDefaultSettings fills ds_SysMgr before the
 * Get...DefaultValue helpers read it; the connection constructor calls it, and the two-argument
 * GetFormattedResult and GetMDLValidString work from those settings alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

using Microsoft.Practices.EnterpriseLibrary.Data;
using JalvoNix;

namespace LWRoundOff
{
    /// <summary>
    /// Class to do rounding operations.
    /// </summary>
    public class LWRoundOffCalculation
    {
        #region Private Fields
        /// <summary>
        /// Settings object whose rounding style, replace flags and replace values are written by
        /// LoadDefaultSettings. FormatResult, FormatBDLResult and GetMDLValidString read them on
        /// every call, and the parameterless constructor never loads them from the database.
        /// </summary>
        private LWRoundOffSettings theRoundOffDefaults;
        /// <summary>
        /// Holds the MDL text from the most recent GetAnalyteDetail call: the caller's RMDL when
        /// one was given, otherwise the analyte's AnlMDL. FormatBDLResult compares results against
        /// it and ReplaceNDValue substitutes it for %MDL%. It carries over between calls on the
        /// same instance, so it is only meaningful after a lookup in the current call.
        /// </summary>
        private string rMDL = string.Empty;
        /// <summary>
        /// PQL counterpart of rMDL, set on each GetAnalyteDetail call from the caller's RPQL or the
        /// analyte's AnlPQL. Its only reader is ReplaceNDValue, which puts it in place of %PQL%.
        /// </summary>
        private string rPQL = string.Empty;
        //The dataset to cache the system manager information.
        private DataSet ds_SysMgr;
        //To get BDL, PQL or AQL values.
        private Database theConn;
        //to be used to get analyte detail information
        private RoundingCache theRoundingCache;
        #endregion Private Fields

        #region Constructors
        ///<summary>
        ///Constructor Method, performs necessary setup for class instance Creation , when no connection is passed as input
        ///</summary>
        public LWRoundOffCalculation()
        {
            // With no connection, theConn stays null and no settings are loaded. IsAdHocAnalyte
            // can then only consult the in-memory ANALYTES table, and an analyte missing from it
            // is treated as known rather than ad hoc.
            theRoundOffDefaults = new LWRoundOffSettings();
            // The cache is created without a connection here, so any analyte details it returns
            // come from whatever the cache can reach without one.
            theRoundingCache = RoundingCache.CreateInstance();
        }

        /// <summary>
        /// Constructor Method, performs necessary setup for class instance Creation , when a connection is passed as input
        /// </summary>
        public LWRoundOffCalculation(Database theConnection)
        {
            //Set the property of connection string.
            theConn = theConnection;

            // The settings object has to exist before LoadDefaultSettings runs, because that
            // method writes each value into it.
            theRoundOffDefaults = new LWRoundOffSettings();

            //Load settings.
            LoadDefaultSettings(theConnection);

            // The cache is created only after the settings load succeeds. If LoadDefaultSettings
            // throws, the exception leaves the constructor and no instance is produced.
            theRoundingCache = RoundingCache.CreateInstance(theConn);
        }
        #endregion Constructors

        #region Public Properties
        ///<summary>
        ///property to access the roundoff defults(class level properties)
        ///</summary>
        public LWRoundOffSettings TheRoundOffDefaults
        {
            // Returns the held settings object itself, so changes made through it affect every
            // later formatting call on this instance.
            get { return theRoundOffDefaults; }
        }

        ///<summary>
        ///property to set the database connection
        ///</summary>
        public Database TheConnection { set { theConn = value; } }
        #endregion Public Properties

        #region Methods
        /// <summary>
        /// Returns formatted result based on Analyte Details
        /// </summary>
        /// <param name="sampNo">string parameter</param>
        /// <param name="aCode">String parameter</param>
        /// <param name="analyteName">String parameter</param>
        /// <param name="unformattedResult">String parameter</param>
        /// <param name="moreParameters">Additional parameters (RMDL, RPQL)</param>
        /// <returns></returns>
        public string GetFormattedResult(string sampNo, string aCode, string analyteName,
            string unformattedResult, params Dictionary<string, string>[] moreParameters)
        {
            try
            {
                // sampNo plays no part in the result; the call forwards everything else to the
                // four-argument overload unchanged.
                return GetFormattedResult(aCode, analyteName, unformattedResult, moreParameters);
            }
            catch { throw; }
        }
        
        /// <summary>
        /// Returns formatted result based on Analyte Details
        /// </summary>
        /// <param name="aCode">String parameter</param>
        /// <param name="analyteName">String parameter</param>
        /// <param name="unformattedResult">String parameter</param>
        /// <param name="moreParameters">Additional parameters (RMDL, RPQL)</param>
        /// <returns></returns>
        public string GetFormattedResult(string aCode, string analyteName,
            string unformattedResult, params Dictionary<string, string>[] moreParameters)
        {
            //Method logic
            string formattedResult = unformattedResult;
            
            // aCode has its quotes escaped once here. Both the cache lookups and the filter
            // strings built in IsAdHocAnalyte receive this escaped form, and IsAdHocAnalyte
            // escapes only analyteName itself.
            aCode = RoundingEngineHelper.FixSingleQuotesForSQL(aCode);

            try
            {
                decimal result;
                AnalyteDetail theAnalyteDetail;

                string rmdl = string.Empty;
                string rpql = string.Empty;

                // Only the first dictionary in moreParameters is read, and only the exact keys
                // RMDL and RPQL. Missing keys leave empty strings, which GetAnalyteDetail replaces
                // with the analyte's own AnlMDL and AnlPQL.
                if (moreParameters.Length > 0)
                {
                    if (moreParameters[0].ContainsKey("RMDL"))
                    {
                        rmdl = moreParameters[0]["RMDL"];
                    }
                    if (moreParameters[0].ContainsKey("RPQL"))
                    {
                        rpql = moreParameters[0]["RPQL"];
                    }
                }

                // The text is parsed with the current culture and NumberStyles.Float, so exponent
                // forms such as 1.5E-3 count as numbers but group separators do not. Anything that
                // fails to parse takes the result-code lookup below instead of being rounded.
                if (decimal.TryParse(unformattedResult, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
                {
                    // An analyte with no ANALYTES row is formatted with the analysis limits and
                    // its AnalysisRoundingFigures. For such an analyte, neither range rules nor
                    // BDL replacement are applied.
                    if (IsAdHocAnalyte(aCode, analyteName))
                    {
                        //Get Analyte Details.
                        theAnalyteDetail = GetAnalyteDetail(aCode, analyteName, true, rmdl, rpql);

                        //Get Formatted Result.
                        formattedResult = FormatResult(unformattedResult, theAnalyteDetail, theAnalyteDetail.AnalysisRoundingFigures);
                    }
                    else
                    {
                        // A listed analyte is looked up with useAnalysisLimits false. This call
                        // also sets rMDL, which the following FormatBDLResult call uses as its
                        // threshold.
                        theAnalyteDetail = GetAnalyteDetail(aCode, analyteName, false, rmdl, rpql);

                        // When the analyte has no range XML, the else branch calls FormatBDLResult
                        // with processPage2 true. Every branch of that method then assigns
                        // formattedResult, so its return value is not needed there.
                        if (theAnalyteDetail.Ranges != null)
                        {
                            // FormatBDLResult returns true when it has already produced the text,
                            // as a replacement or as a format with analysis figures. Only a false
                            // return lets the range rules below pick the figure count.
                            if (!FormatBDLResult(aCode, analyteName, unformattedResult, ref formattedResult, result, ref theAnalyteDetail, rmdl, rpql, false))
                            {
                                //Check if the unformatted result has to be rounded using one of the range operators or as a part of the anlaysis.
                                const string LESS_THAN = "LS";
                                const string LESS_THAN_OR_EQUAL = "LE";
                                const string GREATER_THAN = "GT";
                                const string GREATER_THAN_OR_EQUAL = "GE";
                                const string EQUAL = "EQ";
                                // ALL and AL match any value, so a rule using either of these
                                // codes ends the search as soon as it is reached.
                                const string ALL = "ALL";
                                const string NO_MATH = "AL";
                                const string VALUE = "Value";
                                const string OPERATOR = "Operator";
                                const string OPT = "Opt";
                                const string NO_ROUND = "NO_ROUND";
                                const string FIGURES = "SigFigs";
                                const string RANGE = "Range";

                                // An empty Ranges string skips rule matching entirely, leaving
                                // formattedResult as the raw input text.
                                if (!string.IsNullOrEmpty(theAnalyteDetail.Ranges.ToString()))
                                {
                                    // Each Range child is expected to carry Operator, Value, Opt
                                    // and SigFigs attributes. If an attribute that is read is
                                    // absent, reading its Value throws, and the exception
                                    // propagates out of this method.
                                    XElement rangesElement = XElement.Parse(theAnalyteDetail.Ranges.ToString());
                                    int analyteSigFig = 0;

                                    bool isWithinRange = false;

                                    //implementation of ForEach loop, for setting "analyteSigFig" to the first match
                                    //and then breaking the Looping
                                    foreach (XElement x in rangesElement.Elements(RANGE))
                                    {
                                        // Rules are tried in document order and the first match
                                        // wins. Example: with an LS 10 rule giving 2 figures
                                        // followed by an ALL rule giving 3, the value 5 gets 2
                                        // figures and 12 gets 3. An unknown operator code matches
                                        // nothing.
                                        switch (x.Attribute(OPERATOR).Value)
                                        {
                                            case LESS_THAN:
                                                // Both the result and the rule's Value are re-parsed
                                                // here with the same culture and style as the
                                                // initial TryParse, so comparisons follow the user's
                                                // decimal separator.
                                                if (decimal.Parse(unformattedResult, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture) <
                                                    decimal.Parse(x.Attribute(VALUE).Value, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture))
                                                {
                                                    // An Opt of NO_ROUND gives a count of 0.
                                                    // FormatResult returns a significant-figure analyte
                                                    // unchanged for 0, but on its decimal-places path a
                                                    // count of 0 rounds to a whole number when AnlMDL is
                                                    // not empty.
                                                    analyteSigFig =
                                                        x.Attribute(OPT).Value == NO_ROUND
                                                            ? 0
                                                            : int.Parse(x.Attribute(FIGURES).Value);
                                                    isWithinRange = true;
                                                }
                                                break;

                                            case LESS_THAN_OR_EQUAL:
                                                if (decimal.Parse(unformattedResult, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture) <=
                                                    decimal.Parse(x.Attribute(VALUE).Value, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture))
                                                {
                                                    analyteSigFig =
                                                        x.Attribute(OPT).Value == NO_ROUND
                                                            ? 0
                                                            : int.Parse(x.Attribute(FIGURES).Value);
                                                    isWithinRange = true;
                                                }
                                                break;

                                            case GREATER_THAN:
                                                if (decimal.Parse(unformattedResult, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture) >
                                                    decimal.Parse(x.Attribute(VALUE).Value, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture))
                                                {
                                                    analyteSigFig =
                                                        x.Attribute(OPT).Value == NO_ROUND
                                                            ? 0
                                                            : int.Parse(x.Attribute(FIGURES).Value);
                                                    isWithinRange = true;
                                                }
                                                break;

                                            case GREATER_THAN_OR_EQUAL:
                                                if (decimal.Parse(unformattedResult, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture) >=
                                                    decimal.Parse(x.Attribute(VALUE).Value, NumberStyles.Float,
                                                        CultureInfo.CurrentCulture))
                                                {
                                                    analyteSigFig =
                                                        x.Attribute(OPT).Value == NO_ROUND
                                                            ? 0
                                                            : int.Parse(x.Attribute(FIGURES).Value);
                                                    isWithinRange = true;
                                                }
                                                break;

                                            case EQUAL:
                                                if (decimal.Parse(unformattedResult, NumberStyles.Float, CultureInfo.CurrentCulture) == decimal.Parse(x.Attribute(VALUE).Value, NumberStyles.Float, CultureInfo.CurrentCulture))
                                                {
                                                    analyteSigFig =
                                                        x.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(x.Attribute(FIGURES).Value);
                                                    isWithinRange = true;
                                                }
                                                break;

                                            // ALL and AL need no comparison and take their figure
                                            // count directly.
                                            case ALL:
                                            case NO_MATH:
                                                analyteSigFig =
                                                    x.Attribute(OPT).Value == NO_ROUND
                                                        ? 0
                                                        : int.Parse(x.Attribute(FIGURES).Value);
                                                isWithinRange = true;
                                                break;
                                        }
                                        // Stops at the first matching rule so later rules cannot
                                        // override its count.
                                        if (isWithinRange)
                                        {
                                            break;
                                        }
                                    }
                                    // If no rule matched, formattedResult is left as the
                                    // unformatted input rather than rounded.
                                    if (isWithinRange)
                                    {
                                        formattedResult = FormatResult(unformattedResult, theAnalyteDetail,
                                            analyteSigFig);
                                    }
                                }
                            }
                        }
                        else
                        {
                            FormatBDLResult(aCode, analyteName, unformattedResult, ref formattedResult, result, ref theAnalyteDetail, rmdl, rpql, true);
                        }
                    }
                }
                else
                {
                    // Non-numeric text is used as a key into the cache's result codes; text with
                    // no entry is returned exactly as given.
                    if (theRoundingCache.RltCodes.ContainsKey(formattedResult))
                    {
                        formattedResult = theRoundingCache.RltCodes[formattedResult];
                    }
                }
            }
            catch { throw; }
            //return formatted result
            return formattedResult;
        }

        /// <summary>
        /// Format BDL results
        /// </summary>
        private bool FormatBDLResult(string aCode, string analyteName, string unformattedResult, ref string formattedResult, decimal result, ref AnalyteDetail theAnalyteDetail, string rmdl, string rpql, bool processPage2)
        {
            // True means formattedResult now holds the final text. False tells GetFormattedResult
            // to fall through to its range rules.
            bool formatResult = false;
            decimal tstResult;
            bool isNegativeMDL = false;

            try
            {
                // rMDL here is whatever the preceding GetAnalyteDetail call left. A negative MDL
                // disables the zero-or-negative branch and forces processPage2, so the result is
                // always formatted or replaced.
                if (decimal.TryParse(rMDL, NumberStyles.Float, CultureInfo.CurrentCulture, out tstResult))
                {
                    if (tstResult < 0)
                    {
                        isNegativeMDL = true;
                        processPage2 = true;
                    }
                }

                // Zero or negative results take this branch unless the MDL is negative. The ND
                // replacement is tried first, then the BDL replacement, then plain formatting with
                // analysis figures, and every route returns true.
                if (result <= 0 && !isNegativeMDL)
                {
                    //Results is ND.
                    if (theRoundOffDefaults.DEFAULT_REPLACE_ND)
                    {
                        //Replace with ND replace value from Settings.
                        formattedResult = ReplaceNDValue(result.ToString(), theRoundOffDefaults.DEFAULT_ND_REPLACE_VALUE);
                    }
                    else
                    {
                        //Replace ND with BDL replace value from Settings.
                        if (theRoundOffDefaults.DEFAULT_REPLACE_BDL)
                        {
                            // With ND replacement off, the BDL replacement value also covers zero
                            // and negative results. Note that result.ToString() is the parsed
                            // decimal, so %SELF% receives its text rather than the raw input.
                            formattedResult = ReplaceNDValue(result.ToString(), theRoundOffDefaults.DEFAULT_BDL_REPLACE_VALUE);
                        }
                        else
                        {
                            //Get Analyte Details.
                            theAnalyteDetail = GetAnalyteDetail(aCode, analyteName, true, rmdl, rpql);

                            //Get Formatted Result.
                            formattedResult = FormatResult(unformattedResult, theAnalyteDetail, theAnalyteDetail.AnalysisRoundingFigures);
                        }
                    }
                    formatResult = true;
                }
                else if (decimal.TryParse(rMDL, NumberStyles.Float, CultureInfo.CurrentCulture, out tstResult))
                {
                    //Get Analyte Details.
                    theAnalyteDetail = GetAnalyteDetail(aCode, analyteName, true, rmdl, rpql);

                    // tstResult was parsed before the GetAnalyteDetail call just above, so the
                    // threshold is the MDL from the earlier lookup. The refreshed rMDL is what
                    // ReplaceNDValue inserts for %MDL%. Example: MDL 0.5 and result 0.3 take the
                    // below-MDL branch.
                    if (result < tstResult)
                    {
                        // The analyte's own XVal takes precedence over the system BDL replacement
                        // value for a below-MDL result.
                        if (!string.IsNullOrEmpty(theAnalyteDetail.XVal.Trim()))
                        {
                            formattedResult = ReplaceNDValue(result.ToString(), theAnalyteDetail.XVal.Trim());
                            formatResult = true;
                        }
                        else
                        {
                            if (theRoundOffDefaults.DEFAULT_REPLACE_BDL)
                            {
                                formattedResult = ReplaceNDValue(result.ToString(), theRoundOffDefaults.DEFAULT_BDL_REPLACE_VALUE);
                                formatResult = true;
                            }
                            else if (processPage2)
                            {
                                // If neither replacement applies, a below-MDL result is formatted
                                // only when processPage2 is set. Otherwise false is returned and
                                // the range rules decide.
                                formattedResult = FormatResult(unformattedResult, theAnalyteDetail, theAnalyteDetail.AnalysisRoundingFigures);
                                formatResult = true;
                            }
                        }
                    }
                    else
                    {
                        // At or above the MDL, no replacement is made; the result is formatted
                        // with analysis figures only when processPage2 is set.
                        if (processPage2)
                        {
                            formattedResult = FormatResult(unformattedResult, theAnalyteDetail, theAnalyteDetail.AnalysisRoundingFigures);
                            formatResult = true;
                        }
                    }
                }
                else if (processPage2)
                {
                    //Get Analyte Details.
                    theAnalyteDetail = GetAnalyteDetail(aCode, analyteName, true, rmdl, rpql);

                    //Get Formatted Result.
                    formattedResult = FormatResult(unformattedResult, theAnalyteDetail, theAnalyteDetail.AnalysisRoundingFigures);
                    // Reached when rMDL is not numeric, for example empty. With processPage2
                    // false, nothing is assigned and the method returns false.
                    formatResult = true;
                }
            }
            catch { throw; }

            // The ref parameters carry the new text and the analyte detail from the last lookup
            // back to GetFormattedResult.
            return formatResult;
        }

        /// <summary>
        /// Get Analyte Details
        /// </summary>
        /// <param name="aCode"></param>
        /// <param name="analyteName"></param>
        /// <param name="useAnalysisLimits"></param>
        /// <param name="rmdl"></param>
        /// <param name="rpql"></param>
        /// <returns></returns>
        private AnalyteDetail GetAnalyteDetail(string aCode, string analyteName, bool useAnalysisLimits, string rmdl, string rpql)
        {
            // useAnalysisLimits is passed straight to the cache lookup. Ad hoc and BDL paths pass true,
            // and the ranged path passes false.
            AnalyteDetail theAnalyteDetail = theRoundingCache.GetAnalyteDetailFromCache(aCode, analyteName, useAnalysisLimits);

            // A caller-supplied RMDL overrides the cached AnlMDL. Because this writes the shared
            // field, every later MDL comparison and %MDL% substitution in the same call follows
            // the latest lookup.
            rMDL = string.IsNullOrEmpty(rmdl) ? theAnalyteDetail.AnlMDL : rmdl;
            // Same fallback for the PQL: the caller's RPQL, else the analyte's AnlPQL.
            rPQL = string.IsNullOrEmpty(rpql) ? theAnalyteDetail.AnlPQL : rpql;

            // The returned detail supplies AnalysisRoundingFigures, XVal, Ranges and the rounding
            // flags read by FormatResult.
            return theAnalyteDetail;
        }

        /// <summary>
        /// Replace ND value with appropriate value from Settings instead of displaying 0.
        /// </summary>
        /// <param name="unformattedResult"></param>
        /// <param name="defaultReplaceValue"></param>
        /// <returns></returns>
        private string ReplaceNDValue(string unformattedResult, string defaultReplaceValue)
        {
            //Declare variables
            string formattedResult = unformattedResult;

            //Method logic
            try
            {
                // Tokens are checked in the order %MDL%, %PQL%, %SELF%, and only the first one
                // present is replaced. Example: "<%MDL%" with rMDL 0.5 gives "<0.5". If rMDL is
                // empty, a template containing %MDL% and no other token is returned literally.
                if (defaultReplaceValue.Contains("%MDL%") && !string.IsNullOrEmpty(rMDL))
                {
                    formattedResult = defaultReplaceValue.Replace("%MDL%", rMDL);
                }
                else if (defaultReplaceValue.Contains("%PQL%"))
                {
                    // rPQL may be empty, in which case the token is simply removed.
                    formattedResult = defaultReplaceValue.Replace("%PQL%", rPQL);
                }
                else if (defaultReplaceValue.Contains("%SELF%"))
                {
                    // %SELF% takes the result text passed in, which callers supply as the parsed
                    // decimal's ToString.
                    formattedResult = defaultReplaceValue.Replace("%SELF%", unformattedResult);
                }
                else if (!string.IsNullOrEmpty(defaultReplaceValue))
                {
                    // A template with no token is used verbatim. An empty template falls through
                    // and the input text is returned unchanged.
                    formattedResult = defaultReplaceValue;
                }
            }
            catch { throw; }

            // The input text itself is the default when no branch assigned anything.
            return formattedResult;
        }

        /// <summary>
        /// Determine if the analyte is an Ad Hoc analyte.
        /// </summary>
        /// <param name="aCode"></param>
        /// <param name="analyteName"></param>
        /// <returns></returns>
        private bool IsAdHocAnalyte(string aCode, string analyteName)
        {
            // An analyte counts as ad hoc only when a count of matching ANALYTES rows was actually
            // obtained and it is zero.
            bool isAdHocAnlty = false;
            StringBuilder strSQL = new StringBuilder();

            try
            {
                object anltyCount = null;

                DataRow[] anltyRows = null;

                // The in-memory repository is consulted first, so a repository that holds ANALYTES
                // avoids a database round trip for analytes it lists.
                if (RoundOffDataRepository.Instance().TheRoundOffDataRepository != null && RoundOffDataRepository.Instance().TheRoundOffDataRepository.Tables.Contains("ANALYTES"))
                {
                    // The filter matches on both code and name. aCode arrives already escaped from
                    // GetFormattedResult, while analyteName is escaped here.
                    anltyRows =
                        RoundOffDataRepository.Instance()
                            .TheRoundOffDataRepository.Tables["ANALYTES"].Select("ACODE = '" + aCode + "' AND ANLNAME = '" + RoundingEngineHelper.FixSingleQuotesForSQL(analyteName) + "'");
                }

                // Any repository row settles the question as not ad hoc, without querying the
                // database.
                if (anltyRows != null && anltyRows.Length > 0)
                {
                    anltyCount = 1;
                }
                else if (theConn != null)
                {
                    // The database is queried only when the repository had no matching row and a
                    // connection was provided.
                    strSQL.Append("SELECT COUNT(*) FROM ANALYTES WHERE ACODE = '" + aCode + "' AND ANLNAME = '" + RoundingEngineHelper.FixSingleQuotesForSQL(analyteName) + "'");

                    // ExecuteScalar returns the COUNT(*) value. A null or DBNull result is treated
                    // below as not ad hoc.
                    anltyCount = theConn.ExecuteScalar(CommandType.Text, strSQL.ToString());
                }

                // With no repository row and no connection, anltyCount stays null and the analyte
                // is reported as not ad hoc.
                if (anltyCount != null && anltyCount != DBNull.Value)
                {
                    // A count of zero means the analyte is not listed, so it is ad hoc.
                    isAdHocAnlty = Convert.ToInt32(anltyCount) <= 0;
                }
            }
            catch (System.Exception exp)
            {
                // The SQL text is attached under LASTSQL in the exception's Data unless a non-null
                // entry is already present. It is empty when the failure came from the repository
                // step.
                if (!exp.Data.Contains("LASTSQL"))
                {
                    exp.Data.Add("LASTSQL", strSQL.ToString());
                }
                else if (exp.Data["LASTSQL"] == null)
                {
                    exp.Data["LASTSQL"] = strSQL.ToString();
                }
                // The same exception object is thrown again, carrying the added Data entry.
                throw exp;
            }
            return isAdHocAnlty;
        }

        /// <summary>
        /// Format the result based on analyte details
        /// </summary>
        /// <param name="input"></param>
        /// <param name="theAnalyteDetail"></param>
        /// <param name="analyteSigFig"></param>
        /// <returns></returns>
        private string FormatResult(string input, AnalyteDetail theAnalyteDetail, int analyteSigFig)
        {
            int inputlength;
            decimal inputDecimal, outputDecimal = 0.0M;
            bool isExponential = false;
            // Default mantissa pattern with four places after the point, used for exponential
            // input when no other pattern is chosen below.
            string expFormat = "0.000E+00";
            decimal testBase;
            int expExpPlaces = 0;
            // Sign multiplier. The magnitude is rounded, and the sign is put back by multiplying
            // again at the end.
            int DECIMAL_NEG = 1;
            // Sixteen zeros limit how many places any built format or padding can ask for; a count
            // above 16 makes Substring throw.
            string ZERO_PAD = "0000000000000000";

            try
            {
                //Check exponential
                if (input.ToUpper().Contains("E"))
                {
                    // Input counts as exponential only if it contains an E and parses. Such input
                    // is returned in E notation by every route below that checks this flag.
                    isExponential = decimal.TryParse(input, NumberStyles.Float, CultureInfo.CurrentCulture, out testBase);
                    if (isExponential)
                    {
                        // The figure count becomes the number of mantissa places after the point.
                        // Example: 3 builds 0.000E+00, so 12345 would print as 1.235E+04.
                        if (analyteSigFig > 0)
                        {
                            expFormat = "0." + ZERO_PAD.Substring(0, analyteSigFig) + "E+00"; //Fix to implement sig figs on anlyte in edit results
                        }
                        else
                        {
                            // Without a count, the input's own mantissa places are kept. Example:
                            // "1.25E-3" has the separator at 1 and E at 4, giving 2 places and
                            // 0.00E+00. Without a separator, decPos is -1 and the product is
                            // negative, so the default pattern stays.
                            int decPos = 0, ePos = 0;
                            decPos = input.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                            ePos = input.ToUpper().IndexOf("E");
                            if (decPos * ePos > 0)
                            {
                                expExpPlaces = ePos - decPos - 1;
                                expFormat = "0." + ZERO_PAD.Substring(0, expExpPlaces) + "E+00"; //Fix to implement sig figs on anlyte in edit results
                            }
                        }
                    }
                }

                // Significant-figure analytes are rounded on the magnitude; other analytes take
                // the decimal-places branch further down.
                if (theAnalyteDetail.IsSigFigRounding)
                {
                    inputDecimal = decimal.Parse(input, NumberStyles.Float, CultureInfo.CurrentCulture);

                    if (inputDecimal < 0)
                    {
                        DECIMAL_NEG = -1;
                    }
                    else
                    {
                        DECIMAL_NEG = 1;
                    }
                    // From here inputDecimal is non-negative, which the string-based digit
                    // counting below relies on.
                    inputDecimal *= DECIMAL_NEG;

                    #region Range

                    // When ranges are enabled, the range XML overrides the figure count passed in,
                    // even one chosen by GetFormattedResult's own rule scan.
                    if (theAnalyteDetail.IsUseRanges)
                    {
                        const string LESS_THAN = "LS";
                        const string LESS_THAN_OR_EQUAL = "LE";
                        const string GREATER_THAN = "GT";
                        const string GREATER_THAN_OR_EQUAL = "GE";
                        const string EQUAL = "EQ";
                        const string ALL = "ALL";
                        const string NO_MATH = "AL";
                        const string VALUE = "Value";
                        const string OPERATOR = "Operator";
                        const string OPT = "Opt";
                        const string NO_ROUND = "NO_ROUND";
                        const string FIGURES = "SigFigs";
                        const string RANGE = "Range";

                        // The signed value is restored for comparisons, so rule thresholds and the
                        // MDL test see the real sign.
                        decimal dResult = inputDecimal * DECIMAL_NEG;

                        decimal dMDL;
                        // A value below a numeric AnlMDL returns XVal as it stands, with no
                        // rounding or trimming. Example: AnlMDL 0.5 and value 0.2 return XVal.
                        if (decimal.TryParse(theAnalyteDetail.AnlMDL, out dMDL) && dResult < dMDL)
                        {
                            return theAnalyteDetail.XVal;
                        }

                        // Without range XML, the figure count passed in is kept.
                        if (theAnalyteDetail.Ranges != null)
                        {
                            XElement rangesElement = XElement.Parse(theAnalyteDetail.Ranges.ToString());
                            // Reset so that, if no rule matches, the count is 0 and the value is
                            // returned unrounded by the check below.
                            analyteSigFig = 0;
                            bool isWithinRange = false;

                            //implementation of ForEach loop, for setting "analyteSigFig" to the first match
                            //and then breaking the Looping
                            foreach (XElement xElement in rangesElement.Elements(RANGE))
                            {
                                switch (xElement.Attribute(OPERATOR).Value)
                                {
                                    case LESS_THAN:
                                        // Rule Value strings are parsed here without explicit
                                        // arguments, so the current culture's default number
                                        // parsing applies.
                                        if (dResult < decimal.Parse(xElement.Attribute(VALUE).Value))
                                        {
                                            // NO_ROUND gives 0, which leads to the unrounded
                                            // return below.
                                            analyteSigFig = xElement.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(xElement.Attribute(FIGURES).Value);
                                            isWithinRange = true;
                                        }
                                        break;

                                    case LESS_THAN_OR_EQUAL:

                                        if (dResult <= decimal.Parse(xElement.Attribute(VALUE).Value))
                                        {
                                            analyteSigFig = xElement.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(xElement.Attribute(FIGURES).Value);
                                            isWithinRange = true;
                                        }
                                        break;

                                    case GREATER_THAN:

                                        if (dResult > decimal.Parse(xElement.Attribute(VALUE).Value))
                                        {
                                            analyteSigFig = xElement.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(xElement.Attribute(FIGURES).Value);
                                            isWithinRange = true;
                                        }
                                        break;

                                    case GREATER_THAN_OR_EQUAL:

                                        if (dResult >= decimal.Parse(xElement.Attribute(VALUE).Value))
                                        {
                                            analyteSigFig = xElement.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(xElement.Attribute(FIGURES).Value);
                                            isWithinRange = true;
                                        }
                                        break;

                                    case EQUAL:

                                        if (dResult == decimal.Parse(xElement.Attribute(VALUE).Value))
                                        {
                                            analyteSigFig = xElement.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(xElement.Attribute(FIGURES).Value);
                                            isWithinRange = true;
                                        }
                                        break;

                                    case ALL:
                                    case NO_MATH:
                                        analyteSigFig = xElement.Attribute(OPT).Value == NO_ROUND ? 0 : int.Parse(xElement.Attribute(FIGURES).Value);
                                        isWithinRange = true;
                                        break;
                                }//end switch statement

                                if (isWithinRange)
                                {
                                    // The exponential pattern is rebuilt from the chosen count, so
                                    // E-notation output follows the matched rule.
                                    expFormat = "0." + ZERO_PAD.Substring(0, analyteSigFig) + "E+00";
                                    break;
                                }
                            }
                        }
                    }

                    #endregion Range

                    // A count of 0 (NO_ROUND, or no matching rule) returns the value, with its
                    // sign, without rounding.
                    if (analyteSigFig == 0)
                    {
                        outputDecimal = inputDecimal * DECIMAL_NEG;
                        return Convert.ToString(outputDecimal);
                    }

                    //Get Formatted Result
                    outputDecimal = 0;

                    //Decimal check
                    if (inputDecimal.ToString().Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                    {
                        // Below-one values are rounded to count plus leading zeros. Example:
                        // 0.004567 with 2 figures has 2 zeros, so it rounds to 4 places, giving
                        // 0.0046.
                        if (inputDecimal.ToString().StartsWith("0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            if (analyteSigFig > 0)
                            {
                                int zeroCount = 0;
                                string zeroStr = inputDecimal.ToString().Substring(2);
                                // Counts the zeros right after "0." up to the first other digit;
                                // zeroStr skips the two-character "0." prefix.
                                for (int i = 0; i < zeroStr.Length; i++)
                                {
                                    if (zeroStr[i].ToString() != "0")
                                    {
                                        break;
                                    }
                                    zeroCount++;
                                }

                                // Style 'S' rounds halves away from zero; any other style,
                                // including the space or 'F' GetCharDefaultValue can return,
                                // rounds halves to even.
                                if (theRoundOffDefaults.DEFAULT_ROUNDING_STYLE == 'S')
                                {
                                    outputDecimal = Math.Round(inputDecimal, (analyteSigFig + zeroCount), MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    outputDecimal = Math.Round(inputDecimal, (analyteSigFig + zeroCount), MidpointRounding.ToEven);
                                }
                            }
                            else
                            {
                                outputDecimal = inputDecimal;
                            }
                        }
                        else
                        {
                            // Values of one or more with a fraction are split into integer and
                            // fraction text on the current decimal separator.
                            string[] strIntegerDecimal = inputDecimal.ToString().Split(new[] { NumberFormatInfo.CurrentInfo.NumberDecimalSeparator }, StringSplitOptions.None);
                            if (analyteSigFig > 0)
                            {
                                // If the integer digits fit in the count, the rest become
                                // decimals. Example: 12.3456 with 4 figures rounds to 2 places,
                                // giving 12.35.
                                if (strIntegerDecimal[0].Length <= analyteSigFig)
                                {
                                    if (theRoundOffDefaults.DEFAULT_ROUNDING_STYLE == 'S')
                                    {
                                        outputDecimal = Math.Round(inputDecimal, (analyteSigFig - strIntegerDecimal[0].Length), MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        outputDecimal = Math.Round(inputDecimal, (analyteSigFig - strIntegerDecimal[0].Length), MidpointRounding.ToEven);
                                    }
                                }
                                else
                                {
                                    // When the integer part is longer than the figure count, a
                                    // nonzero fraction is kept as one extra digit so it lifts an
                                    // exact-half tail, and the integer is rounded to the figure
                                    // count.
                                    inputDecimal = Convert.ToDecimal(strIntegerDecimal[0]) * 10 + (inputDecimal != Math.Truncate(inputDecimal) ? 1 : 0);
                                    // Example: 12345.6 with 3 figures becomes 123451.
                                    // GetFormattedResultForInteger rounds it to 123000, and
                                    // dividing by 10 gives 12300. For 12350.0, the value 123500 is
                                    // an exact half and rounds to even, giving 12400.
                                    inputlength = analyteSigFig;

                                    // inputlength is passed by ref but is not changed by
                                    // GetFormattedResultForInteger.
                                    GetFormattedResultForInteger(ref inputlength, inputDecimal, ref outputDecimal);
                                    // Undoes the multiply by ten that made room for the fraction
                                    // flag digit.
                                    outputDecimal /= 10;
                                }
                            }
                            else
                            {
                                outputDecimal = inputDecimal;
                            }
                        }

                        //ToString conversion
                        string outputDecimalString = outputDecimal.ToString();

                        // Only text containing a separator is adjusted for figure count. Whole
                        // results from the integer path skip this block and fall through to the
                        // return at the end of the method.
                        if (outputDecimalString.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            string decimalCheckStr = outputDecimalString.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "");
                            // Leading zeros of a nonzero value are not counted as figures.
                            int sigLength = outputDecimal == 0 ? decimalCheckStr.Length : decimalCheckStr.TrimStart('0').Length;
                            // Decimal rounding never adds trailing zeros, so they are padded on.
                            // Example: 12.3 needing 4 figures has 3 digits and becomes 12.30.
                            if (sigLength < analyteSigFig)
                            {
                                outputDecimalString = outputDecimalString.PadRight(outputDecimalString.Length + (analyteSigFig - sigLength), '0');
                            }
                            else
                            {
                                // Excess characters are removed from the end when a value not
                                // starting with 0 has more digits than the count. Example: 12.3456
                                // with 4 figures loses two characters, giving 12.34.
                                if (!decimalCheckStr.StartsWith("0") && decimalCheckStr.Length > analyteSigFig)
                                {
                                    for (int i = 0; i < decimalCheckStr.Length - analyteSigFig; i++)
                                    {
                                        outputDecimalString = outputDecimalString.Remove(outputDecimalString.Length - 1, 1);
                                    }
                                }
                                else if (decimalCheckStr.StartsWith("0") && decimalCheckStr.Length == analyteSigFig)
                                {
                                    //This is a very specific case and has to be handled like this.
                                    outputDecimalString = outputDecimalString.PadRight(outputDecimalString.Length + 1, '0');
                                }
                            }
                            // Parsing the padded text back keeps trailing zeros, because decimal
                            // stores its scale, so 12.30 survives as 12.30.
                            outputDecimal = decimal.Parse(outputDecimalString, NumberStyles.Float, CultureInfo.CurrentCulture);
                            outputDecimal *= DECIMAL_NEG;
                            if (isExponential)
                            {
                                // Exponential input is returned in the pattern built above instead
                                // of plain decimal text.
                                return outputDecimal.ToString(expFormat);
                            }
                            return outputDecimal.ToString();
                        }
                        // The sign is restored for the separator-free result before the shared
                        // return at the end of the method.
                        outputDecimal *= DECIMAL_NEG;

                    }
                    else // it's a number
                    {
                        // A whole-number magnitude is rounded by text to the figure count; for
                        // example, 12345 with 3 figures gives 12300.
                        inputlength = analyteSigFig;

                        GetFormattedResultForInteger(ref inputlength, inputDecimal, ref outputDecimal);
                        outputDecimal *= DECIMAL_NEG;
                        // A short result is padded as decimals. Example: 5 with 3 figures builds
                        // the pattern 0.00 and returns 5.00.
                        if (outputDecimal.ToString().Length < inputlength)
                        {
                            if (isExponential)
                            {
                                return outputDecimal.ToString(expFormat);
                            }

                            //Results are less than required pad with 0 and send back.
                            string outputstr = ZERO_PAD; //Max zero pad string
                            //Fix--user zero pad instead of decimal as limit
                            outputstr = "0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + outputstr.Substring(0, inputlength - outputDecimal.ToString().Length);
                            return outputDecimal.ToString(outputstr);
                        }
                        if (isExponential)
                        {
                            return outputDecimal.ToString(expFormat);
                        }

                        // Results that already have enough characters are returned plainly.
                        return Convert.ToString(outputDecimal);
                    }
                }
                else
                {
                    // Non-significant-figure analytes treat the count as decimal places.
                    inputDecimal = decimal.Parse(input, NumberStyles.Float, CultureInfo.CurrentCulture);
                    outputDecimal = 0;

                    if (analyteSigFig > 0)
                    {
                        // As on the other path, the magnitude is rounded and the sign multiplied
                        // back afterwards.
                        if (inputDecimal >= 0)
                        {
                            DECIMAL_NEG = 1;
                        }
                        else
                        {
                            DECIMAL_NEG = -1;
                        }

                        inputDecimal *= DECIMAL_NEG;

                        // Rounding follows the same style rule as the significant-figure path.
                        if (theRoundOffDefaults.DEFAULT_ROUNDING_STYLE == 'S')
                        {
                            outputDecimal = Math.Round(inputDecimal, analyteSigFig, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            outputDecimal = Math.Round(inputDecimal, analyteSigFig, MidpointRounding.ToEven);
                        }

                        string outputDecimalString = outputDecimal.ToString();

                        if (outputDecimalString.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            string[] strArray = outputDecimalString.Split(new[] { NumberFormatInfo.CurrentInfo.NumberDecimalSeparator }, StringSplitOptions.None);
                            // Pads the fraction to exactly the count. Example: 2.5 with 3 places
                            // rounds to 2.5 and becomes 2.500.
                            for (int i = analyteSigFig - strArray[1].Length; i > 0; i--)
                            {
                                outputDecimalString += "0";
                            }
                        }
                        else
                        {
                            // A result with no separator gets one, followed by the count in zeros.
                            // Example: 7 with 2 places becomes 7.00.
                            outputDecimalString = outputDecimalString + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                            for (int i = 0; i < analyteSigFig; i++)
                            {
                                outputDecimalString += "0";
                            }
                        }
                        // Parsing the padded text back preserves the trailing zeros as decimal
                        // scale before the sign is restored.
                        outputDecimal = decimal.Parse(outputDecimalString, NumberStyles.Float, CultureInfo.CurrentCulture);
                        outputDecimal *= DECIMAL_NEG;

                        if (isExponential)
                        {
                            return outputDecimal.ToString(expFormat);
                        }

                        return outputDecimal.ToString();
                    }

                    // With a count of 0, a nonempty AnlMDL rounds to a whole number with halves to
                    // even, so 2.5 becomes 2 and 3.5 becomes 4. Otherwise the value is kept as is.
                    if (theAnalyteDetail.AnlMDL.Length > 0)
                    {
                        outputDecimal = Math.Round(inputDecimal, analyteSigFig, MidpointRounding.ToEven);
                    }
                    else
                    {
                        outputDecimal = inputDecimal;
                    }
                }//end of decimal check
            }
            catch (Exception exp)
            {
                throw exp;
            }
            // Shared exit for routes that did not return earlier. Example: a count of 0 and input
            // "1.25E-3" reuse the 2 mantissa places found earlier and print 1.25E-03.
            if (isExponential)
            {
                if (analyteSigFig == 0 && expExpPlaces > 0 && input.ToUpper().Contains("E"))
                {
                    analyteSigFig = expExpPlaces;
                }
                expFormat = "0." + ZERO_PAD.Substring(0, analyteSigFig) + "E+00";
                return outputDecimal.ToString(expFormat);
            }

            return outputDecimal.ToString();
        }

        ///<summary>
        /// Returns a formatted value based on string parm(ctrlName) and significant parameter (ftNumber) 
        ///</summary>
        ///<param name="StrinputDecimal">string parameter</param>
        ///<param name="ftNumber">Int parameter</param>
        ///<returns>string</returns>
        public string GetFormattedResult(string StrinputDecimal, int ftNumber)
        {
            // Standalone rounding that uses no analyte details. DEFAULT_ROUNDING_METHOD with a
            // nonzero DEFAULT_ROUNDING_SIGFIGS or DEFAULT_ROUNDING_DECIMALS overrides ftNumber.
            // LoadDefaultSettings assigns none of these three settings.
            decimal inputDecimal, outputDecimal;
            string returnVal;

            try
            {
                // Text that does not parse with the current culture raises FormatException, which
                // is caught below and returns the trimmed input.
                inputDecimal = decimal.Parse(StrinputDecimal, NumberStyles.Float, CultureInfo.CurrentCulture);
                // The figures are counted on the value without its sign; the sign is put back on
                // the text at the end.
                bool isNegative = inputDecimal < 0;
                inputDecimal = Math.Abs(inputDecimal);
                outputDecimal = 0;
                //Decimal check
                if (inputDecimal.ToString().Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                {
                    // Below-one values first count the zeros after "0." so rounding can skip them.
                    if (inputDecimal.ToString().StartsWith("0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                    {
                        int zeroCount = 0;
                        string zeroStr = inputDecimal.ToString().Substring(2);
                        for (int i = 0; i < zeroStr.Length; i++)
                        {
                            if (zeroStr[i].ToString() != "0")
                            {
                                break;
                            }
                            zeroCount++;
                        }

                        // Method 'S' rounds halves away from zero; 'D' and the ftNumber fallback
                        // round halves to even. In this branch the leading zeros are added to the
                        // places in all three cases. Example: 0.004567 with ftNumber 2 rounds to 4
                        // places, giving 0.0046.
                        if (TheRoundOffDefaults.DEFAULT_ROUNDING_METHOD == 'S' && TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS != 0)
                        {
                            ftNumber = TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS;
                            outputDecimal = Math.Round(inputDecimal, (TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS + zeroCount), MidpointRounding.AwayFromZero);
                        }
                        else if (TheRoundOffDefaults.DEFAULT_ROUNDING_METHOD == 'D' && TheRoundOffDefaults.DEFAULT_ROUNDING_DECIMALS != 0)
                        {
                            ftNumber = TheRoundOffDefaults.DEFAULT_ROUNDING_DECIMALS;
                            outputDecimal = Math.Round(inputDecimal, (TheRoundOffDefaults.DEFAULT_ROUNDING_DECIMALS + zeroCount), MidpointRounding.ToEven);
                        }
                        else
                        {
                            outputDecimal = Math.Round(inputDecimal, (ftNumber + zeroCount), MidpointRounding.ToEven);
                        }
                    }
                    else
                    {
                        string[] strIntegerDecimal = inputDecimal.ToString().Split(new[] { NumberFormatInfo.CurrentInfo.NumberDecimalSeparator }, StringSplitOptions.None);
                        if (ftNumber > 0)
                        {
                            // ftNumber must be positive for any rounding here; otherwise the value
                            // is returned unchanged.
                            if (TheRoundOffDefaults.DEFAULT_ROUNDING_METHOD == 'S' && TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS != 0)
                            {
                                ftNumber = TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS;
                                if (strIntegerDecimal[0].Length <= TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS)
                                {
                                    // The integer part fits in the configured figures, so the rest
                                    // become decimals. Example: 12.345 with 4 figures gives 12.35.
                                    outputDecimal = Math.Round(inputDecimal, (TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS - strIntegerDecimal[0].Length), MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    // A nonzero fraction is kept as one extra digit so it lifts an
                                    // exact-half tail.
                                    inputDecimal = Convert.ToDecimal(strIntegerDecimal[0], CultureInfo.CurrentCulture) * 10 + (inputDecimal != Math.Truncate(inputDecimal) ? 1 : 0);
                                    GetFormattedResultForInteger(ref ftNumber, inputDecimal, ref outputDecimal);
                                    outputDecimal /= 10;
                                }
                            }
                            else if (TheRoundOffDefaults.DEFAULT_ROUNDING_METHOD == 'D' && TheRoundOffDefaults.DEFAULT_ROUNDING_DECIMALS != 0)
                            {
                                // Decimal mode rounds to the configured places directly, with no
                                // allowance for leading zeros because the value is at least one.
                                ftNumber = TheRoundOffDefaults.DEFAULT_ROUNDING_DECIMALS;
                                outputDecimal = Math.Round(inputDecimal, TheRoundOffDefaults.DEFAULT_ROUNDING_DECIMALS, MidpointRounding.ToEven);
                            }
                            else if (strIntegerDecimal[0].Length <= ftNumber)
                            {
                                // Without configured settings, ftNumber figures are split the same
                                // way, with halves to even.
                                outputDecimal = Math.Round(inputDecimal, (ftNumber - strIntegerDecimal[0].Length), MidpointRounding.ToEven);
                            }
                            else
                            {
                                // A nonzero fraction is kept as one extra digit so it lifts an
                                // exact-half tail, and the integer is cut to ftNumber figures.
                                inputDecimal = Math.Truncate(inputDecimal) * 10 + (inputDecimal != Math.Truncate(inputDecimal) ? 1 : 0);
                                // Same multiply-by-ten scheme as in FormatResult. Example: 1234.5
                                // with 2 figures becomes 12345, rounds to 12000, and divided by 10
                                // gives 1200.
                                GetFormattedResultForInteger(ref ftNumber, inputDecimal, ref outputDecimal);
                                outputDecimal /= 10;
                            }
                        }
                        else
                        {
                            // A non-positive ftNumber leaves a value of one or more unrounded.
                            outputDecimal = inputDecimal;
                        }
                    }

                    //ToString conversion
                    returnVal = outputDecimal.ToString();

                    if (returnVal.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                    {
                        // Below-one text is rebuilt as "0.", the leading zeros, then the
                        // significant digits padded to ftNumber. Example: 0.0046 with 3 figures
                        // becomes 0.00460.
                        if (returnVal.StartsWith("0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        {
                            int zeroCount = 0;
                            string zeroStr = returnVal.Substring(2);
                            for (int i = 0; i < zeroStr.Length; i++)
                            {
                                if (zeroStr[i].ToString() != "0")
                                {
                                    break;
                                }
                                zeroCount++;
                            }
                            // Keeps only the digits after the leading zeros, so the padding below
                            // counts significant digits.
                            returnVal = zeroStr.Substring(zeroCount);

                            if (returnVal.Length < ftNumber)
                            {
                                returnVal = "0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "".PadRight(zeroCount, '0') + returnVal.PadRight(returnVal.Length + (ftNumber - returnVal.Length), '0');
                            }
                            else
                            {
                                returnVal = "0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "".PadRight(zeroCount, '0') + returnVal;
                            }
                        }
                        else
                        {
                            // Other values count all digits without the separator. Example: 12.3
                            // with 4 figures becomes 12.30.
                            string decimalCheck = returnVal.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "");
                            if (decimalCheck.Length < ftNumber)
                            {
                                returnVal = returnVal.PadRight(returnVal.Length + (ftNumber - decimalCheck.Length), '0');
                            }
                        }
                    }
                }
                else
                {
                    // Whole-number input uses only the 'S' override; decimal mode does not apply,
                    // and no padding is added, so 5 with 3 figures stays 5.
                    if (TheRoundOffDefaults.DEFAULT_ROUNDING_METHOD == 'S' && TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS != 0)
                    {
                        ftNumber = TheRoundOffDefaults.DEFAULT_ROUNDING_SIGFIGS;
                    }
                    // Rounds the magnitude by text. For example, 12345 with 3 figures gives 12300.
                    GetFormattedResultForInteger(ref ftNumber, inputDecimal, ref outputDecimal);

                    returnVal = outputDecimal.ToString();
                }
                // The minus is prefixed after padding, so it is never counted as a digit.
                if (isNegative)
                {
                    returnVal = "-" + returnVal;
                }
            }
            catch (FormatException)
            {
                // Unparseable input comes back trimmed rather than raising an error.
                returnVal = StrinputDecimal.Trim();
            }
            catch (Exception exp)
            {
                // Other failures, such as OverflowException for values beyond the decimal range,
                // are thrown again.
                throw exp;
            }
            return returnVal;
        }

        /// <summary>
        /// Function to format the integer value of given decimal to a size of ftNumber based on midpoint rounding given in the class level property(TheRoundOffDefaults)
        /// </summary>
        /// <param name="ftNumber">Int parameter</param>
        /// <param name="inputDecimal">Decimal parameter</param>
        /// <param name="outputDecimal">Decimal reference parameter</param>
        private void GetFormattedResultForInteger(ref int ftNumber, decimal inputDecimal, ref decimal outputDecimal)
        {
            // we need to remove all the extra decimals and get just the S.Figures of the result
            // Eg. if ftNumber = 4, we will round off everything after 4 digits, and retain just the 4 digits
            if (ftNumber < inputDecimal.ToString().Length && ftNumber > 0)
            {
                // Split the input decimal in to 2 parts, attaching the remaining decimals to the variable "numAfterFtNumber"
                // Check if the decimal is closer to the next highest number or the least highest number
                // If the number is closer to higher one than simply add one to the base number which has the first 4 digits.

                decimal numBeforeFtNumber = decimal.Parse(inputDecimal.ToString().Substring(0, ftNumber), CultureInfo.CurrentCulture);
                // Callers pass whole, non-negative values, so every character of the text is a
                // digit. The head is the first ftNumber digits and the tail is the rest.
                decimal numAfterFtNumber = decimal.Parse(inputDecimal.ToString().Substring(ftNumber), CultureInfo.CurrentCulture);

                // dotLoop is one less than the tail length, so remLimit is 5 followed by dotLoop
                // zeros, exactly half of the tail's place. Example: 123456 with 3 figures has tail
                // 456 and limit 500.
                int dotLoop = inputDecimal.ToString().Length - 1 - ftNumber;
                string remLimit = "5";
                decimal remLimitDecimal;
                for (int i = 0; i < dotLoop; i++)
                {
                    remLimit += "0";
                }

                remLimitDecimal = decimal.Parse(remLimit, CultureInfo.CurrentCulture);

                // An exact half rounds the head up in style 'S' and to even otherwise. Example:
                // to even, 123500 with 3 figures gives 124000, and 122500 gives 122000. A tail
                // above half always rounds up.
                if (remLimitDecimal == numAfterFtNumber)
                {
                    // The head's parity decides an exact half only when the style is not 'S'.
                    if (numBeforeFtNumber % 2 != 0 || theRoundOffDefaults.DEFAULT_ROUNDING_STYLE == 'S')
                    {
                        numBeforeFtNumber = numBeforeFtNumber + 1;
                    }
                }
                else if (numAfterFtNumber > remLimitDecimal)
                {
                    // Rounding up may carry into an extra digit. Example: 999600 with 3 figures
                    // gives head 1000 and result 1000000.
                    numBeforeFtNumber = numBeforeFtNumber + 1;
                }

                // Appending as many zeros as the tail had digits restores the original magnitude.
                string roundedText = numBeforeFtNumber.ToString();
                if (dotLoop >= 0)
                {
                    for (int i = 0; i < dotLoop + 1; i++)
                    {
                        roundedText += "0";
                    }
                }

                outputDecimal = decimal.Parse(roundedText, CultureInfo.CurrentCulture);

                return;
            }
            // When ftNumber is not positive or covers every digit, the value is returned
            // unchanged.
            outputDecimal = inputDecimal;
        }

        ///<summary>
        ///Get MDL Valid String from input string
        ///</summary>
        ///<param name="inputString">String parameter</param>
        ///<param name="cult">CompareCulture param</param>
        ///<returns>String</returns>
        public string GetMDLValidString(string inputString, CompareCulture cult)
        {
            // Returns an empty string for text that is not a valid number and for any failure,
            // because the outer catch absorbs every exception.
            string testResult = "";
            bool result;

            try
            {
                testResult = inputString;

                // En_US validation does not accept exponents, while Locale validation uses float's
                // default style, which does.
                result = IsValidNumber(testResult, cult);
                if (!result)
                {
                    testResult = "";
                }
                else
                {
                    // For en-US text, positive values are replaced by the BDL value when both its
                    // flag and ROUND_IMPORTED_RESULTS are set. Otherwise, zero or negative values
                    // are replaced by the ND value when that flag is set. Without either
                    // replacement, "." is converted to the current separator.
                    if (cult == CompareCulture.En_US)
                    {
                        //If the result is a BDL, replace with the DEFAULT_BDL_REPLACE_VALUE
                        if (theRoundOffDefaults.DEFAULT_REPLACE_BDL && theRoundOffDefaults.ROUND_IMPORTED_RESULTS)
                        {
                            try
                            {
                                // Zero and negative values are kept as typed when only BDL
                                // replacement is active, since the ND branch is skipped whenever
                                // the BDL flags hold.
                                if (Convert.ToDecimal(testResult) > 0)
                                {
                                    testResult = theRoundOffDefaults.DEFAULT_BDL_REPLACE_VALUE;
                                }
                            }
                            catch (FormatException exp)
                            {
                                throw exp;
                            }
                            catch (Exception exp)
                            {
                                throw exp;
                            }
                        }
                        else if (theRoundOffDefaults.DEFAULT_REPLACE_ND && theRoundOffDefaults.ROUND_IMPORTED_RESULTS) //If it's an ND, replace with the DEFAULT_ND_REPLACE_VALUE
                        {
                            try
                            {
                                if (Convert.ToDecimal(testResult) <= 0)
                                {
                                    testResult = theRoundOffDefaults.DEFAULT_ND_REPLACE_VALUE;
                                }
                            }
                            catch (Exception exp)
                            {
                                throw exp;
                            }
                        }
                        else
                        {
                            string decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            if (decSep != ".")
                            {
                                // Example: in a culture whose separator is a comma, "0.5" becomes
                                // "0,5".
                                testResult = testResult.Replace(".", decSep);
                            }
                        }
                    }
                    else if (cult == CompareCulture.Locale)
                    {
                        //If the result is a BDL, replace with the DEFAULT_BDL_REPLACE_VALUE
                        if (theRoundOffDefaults.DEFAULT_REPLACE_BDL && theRoundOffDefaults.ROUND_IMPORTED_RESULTS)
                        {
                            try
                            {
                                // Locale text is converted with the current culture, so its own
                                // separator is read correctly.
                                if (Convert.ToDecimal(testResult, CultureInfo.CurrentCulture) > 0)
                                {
                                    testResult = theRoundOffDefaults.DEFAULT_BDL_REPLACE_VALUE;
                                }
                            }
                            catch (FormatException exp)
                            {
                                throw exp;
                            }
                            catch (Exception exp)
                            {
                                throw exp;
                            }
                        }
                        else if (theRoundOffDefaults.DEFAULT_REPLACE_ND && theRoundOffDefaults.ROUND_IMPORTED_RESULTS) //If it's an ND, replace with the DEFAULT_ND_REPLACE_VALUE
                        {
                            try
                            {
                                if (Convert.ToDecimal(testResult, CultureInfo.CurrentCulture) <= 0)
                                {
                                    testResult = theRoundOffDefaults.DEFAULT_ND_REPLACE_VALUE;
                                }
                            }
                            catch (Exception exp)
                            {
                                throw exp;
                            }
                        }
                        else
                        {
                            string decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                            if (decSep != ".")
                            {
                                // The reverse conversion: locale text is normalised to use "." as
                                // the separator.
                                testResult = testResult.Replace(decSep, ".");
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including those thrown again by the inner catches, ends in an
                // empty string.
                testResult = "";
            }

            return testResult;
        }

        ///<summary>
        ///Reset RoundOff Cache.
        ///</summary>
        public void ResetRoundOffCache()
        {
            // Clears the cache's stored data; analyte details fetched after this call come from
            // fresh lookups.
            theRoundingCache.ResetRoundOffCache();
        }

        ///<summary>
        ///Determine of a specified string is valid for a specified culture or not.
        ///</summary>
        ///<param name="inputString">String parameter</param>
        ///<param name="cult">CompareCulture param</param>
        ///<returns>Boolean</returns>
        private bool IsValidNumber(string inputString, CompareCulture cult)
        {
            // An unrecognised CompareCulture value is never valid.
            switch (cult)
            {
                case CompareCulture.En_US:
                    try
                    {
                        // Parsing as float with en-US and NumberStyles.Number allows group
                        // separators and a sign but no exponent.
                        float.Parse(inputString, NumberStyles.Number, new CultureInfo("en-US"));
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case CompareCulture.Locale:
                    try
                    {
                        // The current culture's separators and default float style apply here.
                        float.Parse(inputString, CultureInfo.CurrentCulture);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Trims the leading zero's on the left side of string
        /// </summary>
        /// <param name="str"> string to remove leading zero </param>
        /// <returns> updated string that has no leading zeros </returns>
        private string TrimLeadingZeros(string str)
        {
            // Example: "007" becomes "7"; a string of only zeros becomes empty.
            int leadingZeroCount = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] != '0')
                {
                    break;
                }
                leadingZeroCount++;
            }
            if (leadingZeroCount > 0)
            {
                str = str.Substring(leadingZeroCount);
            }
            return str;
        }

        /// <summary>
        /// Loads default settings from SYSMGR table.
        /// </summary>
        /// <param name="theConnection">Database param</param>
        public void LoadDefaultSettings(Database theConnection)
        {
            // strSQL stays empty when the repository supplies the rows, so a failure on that route
            // is tagged with an empty LASTSQL.
            string strSQL = string.Empty;
            try
            {
                // A repository SYSMGR table is copied, so later reads use this instance's own copy
                // and never touch the database.
                if (RoundOffDataRepository.Instance().TheRoundOffDataRepository != null && RoundOffDataRepository.Instance().TheRoundOffDataRepository.Tables.Contains("SYSMGR"))
                {
                    ds_SysMgr = new DataSet();
                    ds_SysMgr.Tables.Add(RoundOffDataRepository.Instance().TheRoundOffDataRepository.Tables["SYSMGR"].Copy());
                }
                else
                {
                    // Only the eight options read below are fetched. Each must have a row, because
                    // the helpers index the first match and throw when none exists.
                    strSQL = "SELECT * FROM SYSMGR WHERE SYSMGROPT IN ('" +
                             EnumRoundingDefaultSettings.DEFAULT_ROUNDING_STYLE + "', '" +
                             EnumRoundingDefaultSettings.DEFAULT_REPLACE_BDL + "', '" +
                             EnumRoundingDefaultSettings.DEFAULT_BDL_REPLACE_VALUE + "', '" +
                             EnumRoundingDefaultSettings.DEFAULT_REPLACE_ND + "', '" +
                             EnumRoundingDefaultSettings.DEFAULT_ND_REPLACE_VALUE + "', '" +
                             EnumRoundingDefaultSettings.ROUND_MANUAL_RESULTS + "', '" +
                             EnumRoundingDefaultSettings.ROUND_CALCULATED_RESULTS + "', '" +
                             EnumRoundingDefaultSettings.ROUND_IMPORTED_RESULTS + "')";

                    // A null connection fails here, and the exception is tagged with this SQL text
                    // below.
                    ds_SysMgr = theConnection.ExecuteDataSet(CommandType.Text, strSQL);
                }

                // The style comes from the SYSMGRVAL column, and FormatResult compares it against
                // 'S'.
                theRoundOffDefaults.DEFAULT_ROUNDING_STYLE = GetCharDefaultValue(EnumRoundingDefaultSettings.DEFAULT_ROUNDING_STYLE.ToString());
                // Flags come from SYSMGRBVAL and replacement texts from SYSMGRVAL, through the
                // matching helper for each type.
                theRoundOffDefaults.DEFAULT_REPLACE_BDL = GetBooleanDefaultValue(EnumRoundingDefaultSettings.DEFAULT_REPLACE_BDL.ToString());
                theRoundOffDefaults.DEFAULT_BDL_REPLACE_VALUE = GetStringDefaultValue(EnumRoundingDefaultSettings.DEFAULT_BDL_REPLACE_VALUE.ToString());
                theRoundOffDefaults.DEFAULT_REPLACE_ND = GetBooleanDefaultValue(EnumRoundingDefaultSettings.DEFAULT_REPLACE_ND.ToString());
                theRoundOffDefaults.DEFAULT_ND_REPLACE_VALUE = GetStringDefaultValue(EnumRoundingDefaultSettings.DEFAULT_ND_REPLACE_VALUE.ToString());
                theRoundOffDefaults.ROUND_MANUAL_RESULTS = GetBooleanDefaultValue(EnumRoundingDefaultSettings.ROUND_MANUAL_RESULTS.ToString());
                theRoundOffDefaults.ROUND_CALCULATED_RESULTS = GetBooleanDefaultValue(EnumRoundingDefaultSettings.ROUND_CALCULATED_RESULTS.ToString());
                theRoundOffDefaults.ROUND_IMPORTED_RESULTS = GetBooleanDefaultValue(EnumRoundingDefaultSettings.ROUND_IMPORTED_RESULTS.ToString());
            }
            catch (Exception exp)
            {
                // As in IsAdHocAnalyte, LASTSQL is added or filled in before the same exception is
                // thrown again.
                if (!exp.Data.Contains("LASTSQL"))
                {
                    exp.Data.Add("LASTSQL", strSQL);
                }
                else if (exp.Data["LASTSQL"] == null)
                {
                    exp.Data["LASTSQL"] = strSQL;
                }
                throw exp;
            }
        }

        /// <summary>
        /// Returns the default char value for the specified setting name.
        /// </summary>
        /// <param name="SettingName"></param>
        /// <returns></returns>
        private char GetCharDefaultValue(string SettingName)
        {
            char settingValue;

            try
            {
                // Indexing the first row throws when the option is missing, and that exception is
                // thrown again to the caller.
                string settingFetchedValue =
                    ds_SysMgr.Tables[0].Select("SYSMGROPT = '" + SettingName.Trim() + "'")[0]["SYSMGRVAL"].ToString();

                // An empty value maps to a space, which FormatResult treats like any non-'S'
                // style.
                if (settingFetchedValue.CompareTo("") == 0)
                {
                    return ' ';
                }

                try
                {
                    // Convert.ToChar on a string needs exactly one character; any other length is
                    // caught and yields 'F'. Example: "SS" gives 'F'.
                    settingValue = Convert.ToChar(settingFetchedValue);
                }
                catch
                {
                    settingValue = 'F';
                }

                return settingValue;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Returns the default string value for the specified setting name.
        /// </summary>
        /// <param name="SettingName"></param>
        /// <returns></returns>
        private string GetStringDefaultValue(string SettingName)
        {
            try
            {
                // A DBNull value becomes an empty string through ToString.
                return
                    ds_SysMgr.Tables[0].Select("SYSMGROPT = '" + SettingName.Trim() + "'")[0]["SYSMGRVAL"].ToString();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Returns the default int value for the specified setting name.
        /// </summary>
        /// <param name="SettingName"></param>
        /// <returns></returns>
        private int GetIntDefaultValue(string SettingName)
        {
            try
            {

                // Reads SYSMGRLVAL; a missing row or non-integer text returns 0 instead of
                // throwing.
                return Convert.ToInt32(
                    ds_SysMgr.Tables[0].Select("SYSMGROPT = '" + SettingName.Trim() + "'")[0]["SYSMGRLVAL"].ToString(), CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the default boolean value for the specified setting name.
        /// </summary>
        /// <param name="SettingName"></param>
        /// <returns></returns>
        private bool GetBooleanDefaultValue(string SettingName)
        {
            try
            {
                // Only the trimmed text "-1" counts as true; "1", "True" and empty all give false.
                if (ds_SysMgr.Tables[0].Select("SYSMGROPT = '" + SettingName.Trim() + "'")[0]["SYSMGRBVAL"].ToString().Trim().CompareTo("-1") == 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion Methods
    }
}
