/*
 * Compares each item's result value in TheResultList with limit rows from the RLTSPECS table and
 * writes a violation type and the limit that was crossed back onto that item. ValidateAnalysis or
 * ValidateLocation walks the list; for an item whose RESULT is null, its stored rows are first
 * loaded from the RESULT table into the shared ds_Result field. ValidateResult then picks the
 * value source, fetches the limit rows through GetResultSpec and hands each row to
 * ValidateSpecType. All queries run through ExecuteParameterized on the injected Database, which
 * either validation pass clears when it finishes. GetSpecValuesBy offers the same limit lookup to
 * outside callers.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System.Globalization;
namespace ElroVel
{
    /// <summary>
    /// Plain holder for five limit values kept as strings; the validator below reads limits
    /// straight from DataRows and does not use this type.
    /// </summary>
    public class Specifications
    {
        private string upperSpec;
        private string upperWarn;
        private string target;
        private string lowerSpec;
        private string lowerWarn;

        public Specifications()
        {
        }

        public string UpperSpec
        {
            get
            {
                return upperSpec;
            }
            set
            {
                upperSpec = value;
            }
        }

        public string UpperWarn
        {
            get
            {
                return upperWarn;
            }
            set
            {
                upperWarn = value;
            }
        }

        public string Target
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
            }
        }

        public string LowerSpec
        {
            get
            {
                return lowerSpec;
            }
            set
            {
                lowerSpec = value;
            }
        }

        public string LowerWarn
        {
            get
            {
                return lowerWarn;
            }
            set
            {
                lowerWarn = value;
            }
        }
    }
    public class ValidateSpecs60
    {
        private Database theConnection;
        /// <summary>
        /// Items are validated in place: ValidateSpecType writes VIOLVALUE and VIOLTYPE back onto
        /// these objects, so callers read the outcome from this list.
        /// </summary>
        private List<Result> theResultList;
        public Database TheConnection
        {
            get
            {
                return theConnection;
            }
            set
            {
                theConnection = value;
            }
        }
        public List<Result> TheResultList
        {
            get
            {
                return theResultList;
            }
            set
            {
                theResultList = value;
            }
        }
        /// <summary>
        /// Shared between a validation pass and ValidateResult: it holds the RESULT-table rows for
        /// the current item only when that item's RESULT is null, and ValidateResult reads it in
        /// exactly that case.
        /// </summary>
        DataSet ds_Result = null;
        public ValidateSpecs60(Database connection)
        {
            theResultList = new List<Result>();
            TheConnection = connection;
        }
        /// <summary>
        /// Leaves the connection null, so TheConnection must be set before validating; otherwise
        /// both validation methods return false without doing anything.
        /// </summary>
        public ValidateSpecs60()
        {
            theResultList = new List<Result>();
        }
        /// <summary>
        /// Validates every item against the general limits, those stored under LOCCODE
        /// '&amp;GENERAL'. Returns false only when no connection is set. An empty list still
        /// returns true.
        /// </summary>
        public bool ValidateAnalysis()
        {
            string sql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    for (int i = 0; i < TheResultList.Count; i++)
                    {
                        // With no in-memory value, the item's stored rows must be loaded into
                        // ds_Result before ValidateResult runs, because ValidateResult then reads
                        // them instead of the item.
                        if (TheResultList[i].RESULT == null)
                        {
                            sql = "SELECT SAMPNO,ACODE,ANALYTE,RESULT,RESULT2,QUALIFY FROM RESULT WHERE SAMPNO =" + theConnection.BuildParameterName("SAMPNO") + " AND ACODE =" + theConnection.BuildParameterName("ACODE") + " AND ANALYTE =" + theConnection.BuildParameterName("ANALYTE");
                            ds_Result = ExecuteParameterized(sql, "SAMPNO", TheResultList[i].SAMPNO, "ACODE", TheResultList[i].ACODE, "ANALYTE", TheResultList[i].ANALYTE);
                            ValidateResult(i, "ANALYSIS");
                        }
                        else
                        {
                            ValidateResult(i, "ANALYSIS");
                        }

                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The last SQL text is attached to the exception data for diagnostics, unless an
                // inner call such as GetResultSpec already set a non-null value.
                if (!ex.Data.Contains("LASTSQL"))
                    ex.Data.Add("LASTSQL", sql);
                else
                {
                    if (ex.Data["LASTSQL"] == null)
                        ex.Data["LASTSQL"] = sql;
                }
                throw ex;
            }
            finally
            {
                // The connection is dropped after every pass, whether it succeeded or threw. A
                // second call returns false unless TheConnection is assigned again.
                if (theConnection != null)
                    theConnection = null;
            }
        }
        /// <summary>
        /// Same flow as ValidateAnalysis, but the limits are looked up per location, with the
        /// item's SAMPNO passed to GetResultSpec as the location code.
        /// </summary>
        public bool ValidateLocation()
        {
            string sql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    for (int i = 0; i < TheResultList.Count; i++)
                    {
                        if (TheResultList[i].RESULT == null)
                        {
                            sql = "SELECT SAMPNO,ACODE,ANALYTE,RESULT,RESULT2,QUALIFY FROM RESULT WHERE SAMPNO =" + theConnection.BuildParameterName("SAMPNO") + " AND ACODE =" + theConnection.BuildParameterName("ACODE") + " AND ANALYTE =" + theConnection.BuildParameterName("ANALYTE");
                            ds_Result = ExecuteParameterized(sql, "SAMPNO", TheResultList[i].SAMPNO, "ACODE", TheResultList[i].ACODE, "ANALYTE", TheResultList[i].ANALYTE);
                            ValidateResult(i, "LOCATION");
                        }
                        else
                        {
                            ValidateResult(i, "LOCATION");
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("LASTSQL"))
                    ex.Data.Add("LASTSQL", sql);
                else
                {
                    if (ex.Data["LASTSQL"] == null)
                        ex.Data["LASTSQL"] = sql;
                }
                throw ex;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
        }
        /// <summary>
        /// Reads the value either from the item's RESULT or, when that is null, from each row
        /// loaded into ds_Result. For a non-blank value, it runs every matching limit row through
        /// ValidateSpecType. A blank value resets the item to VIOLTYPE 0 with an empty VIOLVALUE.
        /// The return value is always true; errors propagate.
        /// </summary>
        private bool ValidateResult(int iListIndex, string ResultSpec_ObjectType)
        {
            DataTable dtSpec = new DataTable();
            string strSpecValue = string.Empty;
            try
            {
                if (TheResultList[iListIndex].RESULT != null)
                {
                    strSpecValue = TheResultList[iListIndex].RESULT.ToString();
                    if (strSpecValue != null && strSpecValue.Trim() != "")
                    {
                        dtSpec = GetResultSpec(TheResultList[iListIndex].SAMPNO, TheResultList[iListIndex].ACODE, TheResultList[iListIndex].ANALYTE, ResultSpec_ObjectType);
                        if (dtSpec.Rows.Count > 0)
                        {
                            // These columns are added to the local limit table only; results are
                            // written to the list item, not to these rows.
                            dtSpec.Columns.Add("VIOLVALUE");
                            dtSpec.Columns.Add("VIOLTYPE");
                            // With several limit rows, each row may overwrite the item's violation
                            // fields, so the last row that assigns them wins.
                            foreach (DataRow drSpec in dtSpec.Rows)
                            {
                                ValidateSpecType(strSpecValue, drSpec, iListIndex);
                            }
                        }
                    }
                    else
                    {
                        TheResultList[iListIndex].VIOLVALUE = "";
                        TheResultList[iListIndex].VIOLTYPE = 0;
                    }
                }
                else
                {
                    // If the query returned several rows, each is validated in turn and the last
                    // one decides the outcome. If it returned none, the item's violation fields
                    // are left untouched.
                    foreach (DataRow dr in ds_Result.Tables[0].Rows)
                    {
                        strSpecValue = dr["RESULT"].ToString();
                        if (strSpecValue != null && strSpecValue.Trim() != "")
                        {
                            dtSpec = GetResultSpec(TheResultList[iListIndex].SAMPNO, TheResultList[iListIndex].ACODE, TheResultList[iListIndex].ANALYTE, ResultSpec_ObjectType);
                            if (dtSpec.Rows.Count > 0)
                            {
                                dtSpec.Columns.Add("VIOLVALUE");
                                dtSpec.Columns.Add("VIOLTYPE");
                                foreach (DataRow drSpec in dtSpec.Rows)
                                {
                                    ValidateSpecType(strSpecValue, drSpec, iListIndex);
                                }
                            }
                        }
                        else
                        {
                            TheResultList[iListIndex].VIOLVALUE = "";
                            TheResultList[iListIndex].VIOLTYPE = 0;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return true;
        }
        /// <summary>
        /// Returns all limit rows for the analysis code and analyte, both trimmed. The literal
        /// "ANALYSIS" (exact case) selects the '&amp;GENERAL' location; any other type filters on
        /// locCode. An empty table means no limits exist.
        /// </summary>
        private DataTable GetResultSpec(string locCode, string Acode, string Analyte, string ResultSpec_ObjectType)
        {
            DataTable dtSpecTable = new DataTable();
            string sql = string.Empty;
            try
            {
                if (ResultSpec_ObjectType.Equals("ANALYSIS"))
                {
                    sql = "SELECT * FROM RLTSPECS WHERE LOCCODE = '&GENERAL' AND ACODE = " + theConnection.BuildParameterName("ACODE") + " AND ANLNAME = " + theConnection.BuildParameterName("ANLNAME");
                    dtSpecTable = ExecuteParameterized(sql, "ACODE", Acode.Trim(), "ANLNAME", Analyte.Trim()).Tables[0];
                }
                else
                {
                    sql = "SELECT * FROM RLTSPECS WHERE LOCCODE = " + theConnection.BuildParameterName("LOCCODE") + " AND ACODE = " + theConnection.BuildParameterName("ACODE") + " AND ANLNAME = " + theConnection.BuildParameterName("ANLNAME");
                    dtSpecTable = ExecuteParameterized(sql, "LOCCODE", locCode.Trim(), "ACODE", Acode.Trim(), "ANLNAME", Analyte.Trim()).Tables[0];
                }
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("LASTSQL"))
                    ex.Data.Add("LASTSQL", sql);
                else
                {
                    if (ex.Data["LASTSQL"] == null)
                        ex.Data["LASTSQL"] = sql;
                }
                throw ex;
            }
            return dtSpecTable;
        }
        /// <summary>
        /// Classifies one value against one limit row in a fixed order: low spec, then upper spec,
        /// low warn, upper warn, and finally target. A limit that is blank or exactly 0 counts as
        /// unset, so 0 can never act as a limit. Example with LSPEC 10, LWARN 12, TARGET 15, UWARN
        /// 18, USPEC 20: 9 gives type 1 "10", 11 gives type 2 "12", 19 gives type 4 "18", 21 gives
        /// type 5 "20", 15 gives type 0, and 16 gives type 3 "15".
        /// </summary>
        private void ValidateSpecType(string strResult, DataRow dr_Spec, int iListIndex)
        {
            decimal sLowSpec = 0;
            decimal sLowWarn = 0;
            decimal sTarget = 0;
            decimal sUpSpec = 0;
            decimal sUpWarn = 0;
            bool isNumeric = true;
            decimal sResult = 0;
            try
            {
                // Parsing uses the invariant culture, so "12.5" is read the same on every machine;
                // any text that fails to parse is treated as non-numeric.
                sResult = Convert.ToDecimal(strResult, CultureInfo.InvariantCulture);
                isNumeric = true;
            }
            catch
            {
                isNumeric = false;
            }
            if (isNumeric)
            {
                // A DBNull cell converts to an empty string, so missing limits stay 0 (unset). A
                // non-empty limit that is not a number throws here and is not caught.
                if (!string.IsNullOrEmpty(Convert.ToString(dr_Spec["LSPEC"])))
                    sLowSpec = Convert.ToDecimal(dr_Spec["LSPEC"], CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(Convert.ToString(dr_Spec["LWARN"])))
                    sLowWarn = Convert.ToDecimal(dr_Spec["LWARN"], CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(Convert.ToString(dr_Spec["TARGET"])))
                    sTarget = Convert.ToDecimal(dr_Spec["TARGET"], CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(Convert.ToString(dr_Spec["USPEC"])))
                    sUpSpec = Convert.ToDecimal(dr_Spec["USPEC"], CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(Convert.ToString(dr_Spec["UWARN"])))
                    sUpWarn = Convert.ToDecimal(dr_Spec["UWARN"], CultureInfo.InvariantCulture);
                // The low spec check is inclusive (a result equal to LSPEC violates it), while the
                // upper spec check is strict (a result equal to USPEC passes, e.g. 20 with USPEC
                // 20).
                if (sLowSpec != 0 && sResult <= sLowSpec)
                {
                    TheResultList[iListIndex].VIOLVALUE = sLowSpec.ToString();
                    TheResultList[iListIndex].VIOLTYPE = 1;
                }
                else if (sUpSpec != 0 && sResult > sUpSpec)
                {
                    TheResultList[iListIndex].VIOLVALUE = sUpSpec.ToString();
                    TheResultList[iListIndex].VIOLTYPE = 5;
                }
                else
                {
                    // The warning branches return early, so a warning outranks the target check. A
                    // value that hits no limit falls through to the target test below.
                    if (sLowWarn != 0 && sResult <= sLowWarn)
                    {
                        if (sLowSpec != 0)
                        {
                            if (sResult > sLowSpec)
                            {
                                TheResultList[iListIndex].VIOLVALUE = sLowWarn.ToString();
                                TheResultList[iListIndex].VIOLTYPE = 2;
                                return;
                            }
                        }
                        else
                        {
                            TheResultList[iListIndex].VIOLVALUE = sLowWarn.ToString();
                            TheResultList[iListIndex].VIOLTYPE = 2;
                            return;
                        }
                    }
                    // Upper warn works like the low side but mirrored: the value must exceed
                    // UWARN, and if USPEC is set it must not exceed USPEC. For example, 20 with
                    // UWARN 18 and USPEC 20 is type 4.
                    if (sUpWarn != 0 && sResult > sUpWarn)
                    {
                        if (sUpSpec != 0)
                        {
                            if (sResult <= sUpSpec)
                            {
                                TheResultList[iListIndex].VIOLVALUE = sUpWarn.ToString();
                                TheResultList[iListIndex].VIOLTYPE = 4;
                                return;
                            }
                        }
                        else
                        {
                            TheResultList[iListIndex].VIOLVALUE = sUpWarn.ToString();
                            TheResultList[iListIndex].VIOLTYPE = 4;
                            return;
                        }
                    }
                    // When TARGET is unset and no limit was crossed, nothing is written, so the
                    // item keeps whatever an earlier limit row or pass set.
                    if (sTarget != 0)
                    {
                        // An exact decimal match with the target clears the item; comparison is by
                        // value, so 15.0 equals 15.
                        if (sTarget == sResult)
                        {
                            TheResultList[iListIndex].VIOLVALUE = "";
                            TheResultList[iListIndex].VIOLTYPE = 0;
                        }
                        else if (sTarget != sResult)
                        {
                            bool bLowWarn = false;
                            bool bUpWarn = false;
                            if (sLowWarn != 0)
                            {
                                if (sResult > sLowWarn)
                                {
                                    bLowWarn = true;
                                }
                            }
                            else if (sLowSpec != 0)
                            {
                                if (sResult > sLowSpec)
                                {
                                    bLowWarn = true;
                                }
                            }
                            if (sUpWarn != 0)
                            {
                                if (sResult <= sUpWarn)
                                {
                                    bUpWarn = true;
                                }
                            }
                            else if (sUpSpec != 0)
                            {
                                if (sResult <= sUpSpec)
                                {
                                    bUpWarn = true;
                                }
                            }
                            if (bLowWarn && bUpWarn)
                            {
                                TheResultList[iListIndex].VIOLVALUE = sTarget.ToString();
                                TheResultList[iListIndex].VIOLTYPE = 3;
                                return;
                            }
                            // Any mismatch with the target ends as type 3 carrying the target
                            // value, whatever the two flags above computed.
                            TheResultList[iListIndex].VIOLVALUE = sTarget.ToString();
                            TheResultList[iListIndex].VIOLTYPE = 3;
                        }
                    }
                }
            }
            else
            {
                // A non-numeric result, such as a text qualifier, is never compared and always
                // resets the item to no violation.
                TheResultList[iListIndex].VIOLVALUE = "";
                TheResultList[iListIndex].VIOLTYPE = 0;
            }
        }
        /// <summary>
        /// Public lookup of the five limit columns. "ANALYSIS" is matched case-insensitively and
        /// forces the '&amp;GENERAL' location. Otherwise locCode is upper-cased and must not be
        /// null. aCode is always upper-cased, while analyte is passed exactly as given. Returns an
        /// empty table when there is no connection or no matching row. Unlike the validation
        /// methods, this call leaves the connection set.
        /// </summary>
        public DataTable GetSpecValuesBy(string ResultSpec_ObjectType, string locCode, string aCode, string analyte)
        {
            DataTable dtSpecTable = new DataTable();
            string sql = string.Empty;
            try
            {
                if (ResultSpec_ObjectType.ToUpperInvariant().Equals("ANALYSIS"))
                {
                    locCode = "&GENERAL";
                }
                else
                {
                    locCode = locCode.ToUpperInvariant();
                }
                aCode = aCode.ToUpperInvariant();
                if (this.theConnection != null)
                {
                    sql = "SELECT LSPEC, LWARN, TARGET, UWARN, USPEC FROM RLTSPECS WHERE LOCCODE=" + this.theConnection.BuildParameterName("LOCCODE") + " AND ACODE=" + this.theConnection.BuildParameterName("ACODE") + " AND ANLNAME=" + this.theConnection.BuildParameterName("ANLNAME");
                    DataSet ds_spec = ExecuteParameterized(sql, "LOCCODE", locCode, "ACODE", aCode, "ANLNAME", analyte);
                    if (ds_spec != null && ds_spec.Tables.Count > 0 && ds_spec.Tables[0].Rows.Count > 0)
                    {
                        dtSpecTable = ds_spec.Tables[0];
                    }
                }
            }
            catch
            {
                throw;
            }
            return dtSpecTable;
        }
        /// <summary>
        /// Takes alternating parameter names and values: ("ACODE", "X", "ANLNAME", "Y") binds two
        /// string parameters. A trailing name without a value is skipped because the loop needs p +
        /// 1 in range. Requires a non-null connection.
        /// </summary>
        private DataSet ExecuteParameterized(string sql, params string[] namesAndValues)
        {
            using (DbCommand command = theConnection.GetSqlStringCommand(sql))
            {
                for (int p = 0; p + 1 < namesAndValues.Length; p += 2)
                {
                    // A null value is bound as DBNull. Every parameter is typed as a string,
                    // whatever the column type.
                    theConnection.AddInParameter(command, namesAndValues[p], DbType.String, (object)namesAndValues[p + 1] ?? DBNull.Value);
                }
                // The DataSet is fully loaded before the command is disposed, so the returned
                // tables stay usable after this using block.
                return theConnection.ExecuteDataSet(command);
            }
        }
    }
}
