/*
 * Checks result values against specification rows and records on each entry of TheResultList a
 * violation value, a violation type and, when one violation is chosen, its severity. A public
 * Validate method walks the list and calls ValidateResult for each entry. That method takes the
 * spec rows, either loaded from RESULTSPECS or supplied by the caller. For each row, GetSpecMaster
 * attaches priority, severity and spec type from SPECMASTER, and ValidateSpecType compares the
 * result. Each row's outcome is written back into the spec table, and a priority and severity pass
 * then picks one violation for the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;

using Microsoft.Practices.EnterpriseLibrary.Data;

namespace ElroVel
{
    /// <summary>
    /// An instance runs one validation pass at a time, because strResult, strSpecName, strSpecType,
    /// the two numeric limits and ds_SpecName are rewritten for every spec row and read by the
    /// helpers that follow, so calls on one instance must run one after another. Every query goes
    /// through TheConnection, which each public Validate method sets to null when it ends, so it
    /// must be assigned again before any further query.
    /// </summary>
    public class ValidateSampleSpecs
    {
        /// <summary>
        /// Database used for every query in this class. Because the public Validate methods null it
        /// in their finally blocks, a second Validate call without reassigning TheConnection
        /// returns false, and GetSpecValueBy, GetSpecNameAndSeverity and GetSeverityFromSpec, which
        /// do not test it, throw a NullReferenceException.
        /// </summary>
        Database theConnection;
        public Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }
        /// <summary>
        /// Entries to validate. Each Result supplies SAMPNO, ACODE, ANALYTE and optionally RESULT,
        /// and receives VIOLVALUE, VIOLTYPE and EnumSeverity in place. Both constructors start the
        /// list empty, so callers fill it, or replace it through this property, before validating.
        /// </summary>
        List<Result> theResultList;
        public List<Result> TheResultList
        {
            get { return theResultList; }
            set { theResultList = value; }
        }

        /// <summary>
        /// Each name here is also a string case in ValidateSpecType, which switches on the SPECTYPE
        /// text read from SPECMASTER rather than on this enum; a SPECTYPE outside these names
        /// leaves the entry at the null and 0 set before the check.
        /// </summary>
        public enum SpecType { RANGE, RANGEI, WINDOW, WINDOWI, EQ, NEQ, LTE, GTE, LT, GT, ISCONTAINED, MATCH, NOTMATCH, PICKLIST, NOTPICKLIST, IMMLIST, NOTIMMLIST, DISPLAY }

        /// <summary>
        /// ValidateSpecType compares spec names with the text of LSPEC, LWARN, USPEC and UWARN; its
        /// EQ, NEQ, LTE, GTE, LT and GT checks act only on rows carrying one of those four names.
        /// </summary>
        public enum SpecName { CATALOG, LSPEC, LWARN, MCL, TARGET, TOLERENCE, USPEC, UWARN }

        /// <summary>
        /// Severity levels as stored in the SEVERITY column of SPECMASTER; GetSeverityAsDatabase
        /// maps the text to these values, falling back to L.
        /// </summary>
        public enum Severity { H, M, L }

        /// <summary>
        /// Rows read from the RESULT table for an entry whose RESULT is null; the ValidateResult
        /// overloads walk them and take each row's RESULT column as the value to check.
        /// </summary>
        private DataSet ds_Result = null;
        /// <summary>
        /// Spec rows for the entry being checked. Table 0 gains VIOLVALUE, VIOLTYPE, PRIORITY and
        /// SEVERITY columns, which GetSpecMaster and the row loop fill before the priority pass
        /// selects among them; GetSpecMaster also finds the current row here by SPECNAME.
        /// </summary>
        private DataSet ds_SpecName = null;

        /// <summary>
        /// Working values for the current spec row: strResult is the result text, strSpecName and
        /// strTextvalue come from the spec row, strSpecType comes from SPECMASTER through
        /// GetSpecMaster, and strResultGTLT is the number after a leading &lt; or &gt;. All are set
        /// before ValidateSpecType reads them.
        /// </summary>
        string strSpecType, strSpecName, strResult, strResultGTLT, strTextvalue;
        /// <summary>
        /// NUMVALUE1 and NUMVALUE2 of the current spec row as decimals; each stays 0 when its
        /// column is null or does not parse, so a missing limit compares as zero.
        /// </summary>
        decimal intNumvalue1, intNumvalue2;

        /// <summary>
        /// Stores the database for all later queries; the chained constructor has already created
        /// the result list.
        /// </summary>
        public ValidateSampleSpecs(Database connection)
            : this()
        {
            theResultList = new List<Result>();
            TheConnection = connection;
        }

        /// <summary>
        /// Leaves TheConnection null, so the Validate methods return false until it is assigned.
        /// </summary>
        public ValidateSampleSpecs()
        {
            theResultList = new List<Result>();
        }

        /// <summary>
        /// Returns one stored spec value as text for an object, analysis code, analyte and spec
        /// name: TEXTVALUE for TARGET and NUMVALUE1 for every other name. The four arguments pass
        /// through FixSingleQuotes4SQL before going into the SQL text. With no matching row
        /// ExecuteScalar yields null and Convert.ToString turns it into an empty string; a null
        /// column also comes back empty.
        /// </summary>
        public string GetSpecValueBy(string ObjectId, string Analysiscode, string Analytename, string Specname)
        {
            ObjectId = DataFunctions.FixSingleQuotes4SQL(ObjectId);
            Analysiscode = DataFunctions.FixSingleQuotes4SQL(Analysiscode);
            Analytename = DataFunctions.FixSingleQuotes4SQL(Analytename);
            Specname = DataFunctions.FixSingleQuotes4SQL(Specname);
            string sRetVal;
            string sql = string.Empty;
            try
            {
                
                // CompareTo makes this an exact, case-sensitive test, so a spec name of "target"
                // reads NUMVALUE1 instead.
                if (Specname.CompareTo("TARGET") == 0)
                {
                    sql = "SELECT TEXTVALUE FROM RESULTSPECS WHERE OBJECTID = '"+ObjectId+"' AND ANALYSISCODE = '" + Analysiscode + "' AND ANALYTENAME = '" + Analytename + "' AND SPECNAME = '" + Specname + "'";
                    sRetVal = Convert.ToString(theConnection.ExecuteScalar(CommandType.Text, sql));
                }
                else
                {
                    sql = "SELECT NUMVALUE1 FROM RESULTSPECS WHERE OBJECTID = '" + ObjectId + "' AND ANALYSISCODE = '" + Analysiscode + "' AND ANALYTENAME = '" + Analytename + "' AND SPECNAME = '" + Specname + "'";
                    sRetVal = Convert.ToString(theConnection.ExecuteScalar(CommandType.Text, sql));
                }
            }
            catch (Exception exc)
            {
                // Records the SQL text on the exception under LASTSQL unless a deeper method
                // already stored a non-null one, so the innermost failing statement is what
                // reaches the caller; the same pattern closes every query method below.
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            return sRetVal;
        }

        /// <summary>
        /// Validates every entry that already carries a RESULT against one caller-supplied spec
        /// table, instead of loading specs per entry. The table needs SPECNAME, TEXTVALUE,
        /// NUMVALUE1 and NUMVALUE2 columns. The one-argument ValidateResult adds the four outcome
        /// columns to it once and rewrites their values for each entry. Returns false without a
        /// connection and true after the loop.
        /// </summary>
        public bool ValidateSample(System.Data.DataTable dtSampleSpecs)
        {
            string sql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    ds_SpecName = new DataSet();
                    // DataSet.Tables.Add throws an ArgumentException when the table already
                    // belongs to another DataSet, including the one built by an earlier call here,
                    // so each call needs a table not yet attached to a DataSet.
                    ds_SpecName.Tables.Add(dtSampleSpecs);

                    for (int i = 0; i < TheResultList.Count; i++)
                    {
                        // Entries with a null RESULT are skipped and keep whatever outcome they
                        // had.
                        if (TheResultList[i].RESULT != null)
                        {
                            ValidateResult(i);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            finally
            {
                // The connection is dropped after success, after returning false and after an
                // exception alike, so TheConnection must be set again before the next call.
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Validates the result.
        /// </summary>
        public bool ValidateSample()
        {
            string sql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    // Each entry is checked against RESULTSPECS rows of OBJECTTYPE SAMPLE whose
                    // OBJECTID is the entry's SAMPNO; ValidateAnalysis and ValidateLocation differ
                    // only in the object type string passed on.
                    for (int i = 0; i < TheResultList.Count; i++)
                    {
                        // With no RESULT on the entry, the stored RESULT rows for its sample,
                        // analysis code and analyte are read into ds_Result, and ValidateResult
                        // takes the value from them while the entry's own RESULT stays null. If no
                        // row matches, nothing is checked and the entry is left unchanged.
                        if (TheResultList[i].RESULT == null)
                        {
                            sql = "SELECT SAMPNO,ACODE,ANALYTE,RESULT,RESULT2,QUALIFY FROM RESULT WHERE SAMPNO ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].SAMPNO) + "' AND ACODE ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].ACODE) + "' AND ANALYTE ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].ANALYTE) + "'";
                            ds_Result = theConnection.ExecuteDataSet(CommandType.Text, sql);
                            ValidateResult(i, "SAMPLE");
                        }
                        else
                        {
                            ValidateResult(i, "SAMPLE");
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception exc)
            {
                // sql holds the last RESULT query built here, or is empty; a LASTSQL already set
                // by GetResultSpec or another helper deeper in the call is kept, so that statement
                // is the one reported.
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Same pass as ValidateSample(), but the spec rows are read with OBJECTTYPE ANALYSIS;
        /// OBJECTID is still the entry's SAMPNO.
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
                        if (TheResultList[i].RESULT == null)
                        {
                            sql = "SELECT SAMPNO,ACODE,ANALYTE,RESULT,RESULT2,QUALIFY FROM RESULT WHERE SAMPNO ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].SAMPNO) + "' AND ACODE ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].ACODE) + "' AND ANALYTE ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].ANALYTE) + "'";
                            ds_Result = theConnection.ExecuteDataSet(CommandType.Text, sql);
                            ValidateResult(i, "ANALYSIS");
                        }
                        else
                        {
                            ValidateResult(i, "ANALYSIS");
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Same pass with OBJECTTYPE LOCATION; OBJECTID is still the entry's SAMPNO.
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
                            sql = "SELECT SAMPNO,ACODE,ANALYTE,RESULT,RESULT2,QUALIFY FROM RESULT WHERE SAMPNO ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].SAMPNO) + "' AND ACODE ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].ACODE) + "' AND ANALYTE ='" + DataFunctions.FixSingleQuotes4SQL(TheResultList[i].ANALYTE) + "'";
                            ds_Result = theConnection.ExecuteDataSet(CommandType.Text, sql);
                            ValidateResult(i, "LOCATION");
                        }
                        else
                        {
                            ValidateResult(i, "LOCATION");
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Reports whether RESULTSPECS holds any row for the location code and analysis code,
        /// whatever the analyte. Returns false without a connection.
        /// </summary>
        public bool IsSpecAvailable(string strLocCode, string strAnalysisCode)
        {
            bool blnRetValue=false;
            string sql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    sql = "SELECT * FROM RESULTSPECS WHERE OBJECTID='" + DataFunctions.FixSingleQuotes4SQL(strLocCode) + "' AND ANALYSISCODE='" + DataFunctions.FixSingleQuotes4SQL(strAnalysisCode) + "'";
                    // ExecuteScalar returns null only when no row matches, so any matching row
                    // gives true, even one whose first column is null, since that comes back as
                    // DBNull.Value.
                    if (theConnection.ExecuteScalar(CommandType.Text, sql) != null)
                        blnRetValue = true;
                    else
                        blnRetValue = false;
                }
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            return blnRetValue;
        }

        /// <summary>
        /// Reads the first RESULTSPECS row for an object, analysis code and analyte into one
        /// Specifications object. Each of the five columns is read in its own try, so a missing
        /// column, or no row at all, leaves that property as an empty string. Whenever the query
        /// runs the list holds exactly one object, possibly all empty; without a connection it is
        /// empty.
        /// </summary>
        public List<Specifications> GetSpecificationValues(string strLoccode, string strAnlCode, string strAnlName)
        {
            strLoccode = DataFunctions.FixSingleQuotes4SQL(strLoccode);
            strAnlCode = DataFunctions.FixSingleQuotes4SQL(strAnlCode);
            strAnlName = DataFunctions.FixSingleQuotes4SQL(strAnlName);
            List<Specifications> theSpecificationColl = new List<Specifications>();
            string sql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    sql = "SELECT * FROM RESULTSPECS WHERE OBJECTID ='" + strLoccode + "' AND ANALYSISCODE='" + strAnlCode + "' AND ANALYTENAME = '" + strAnlName + "'";
                    DataTable dtblSpec = theConnection.ExecuteDataSet(CommandType.Text, sql).Tables[0];
                    if (dtblSpec != null)
                    {
                        Specifications theSpecification = new Specifications();
                        try
                        {
                            theSpecification.UpperSpec = dtblSpec.Rows[0]["UpperSpec"].ToString();
                        }
                        catch
                        {
                            theSpecification.UpperSpec = "";
                        }
                        try
                        {
                            theSpecification.UpperWarn = dtblSpec.Rows[0]["UpperWarn"].ToString();
                        }
                        catch
                        {
                            theSpecification.UpperWarn = "";
                        }
                        try
                        {
                            theSpecification.Target = dtblSpec.Rows[0]["Target"].ToString();
                        }
                        catch
                        {
                            theSpecification.Target = "";
                        }
                        try
                        {
                            theSpecification.LowerWarn = dtblSpec.Rows[0]["LowerWarn"].ToString();
                        }
                        catch
                        {
                            theSpecification.LowerWarn = "";
                        }
                        try
                        {
                            theSpecification.LowerSpec = dtblSpec.Rows[0]["LowerSpec"].ToString();
                        }
                        catch
                        {
                            theSpecification.LowerSpec = "";
                        }
                        theSpecificationColl.Add(theSpecification);
                    }
                }
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            return theSpecificationColl;
        }

        /// <summary>
        /// Looks up SPECNAME and SEVERITY for a violation type in SPECMASTER. Type 0 stands for no
        /// violation and returns empty strings without a query; an unknown type also returns empty
        /// strings. TheConnection is used without a null test.
        /// </summary>
        public Spec GetSpecNameAndSeverity(int IntViolType)
        {
            string sql = string.Empty;
            try
            {
                Spec obSpec = new Spec();
                if (IntViolType != 0)
                {
                    sql = "SELECT SPECNAME,SEVERITY FROM SPECMASTER WHERE VIOLTYPE = " + IntViolType.ToString();
                    DataTable dtSpName = theConnection.ExecuteDataSet(CommandType.Text, sql).Tables[0];
                    if (dtSpName.Rows.Count > 0)
                    {
                        obSpec.SpecName = dtSpName.Rows[0]["SPECNAME"].ToString();
                        obSpec.Severity = dtSpName.Rows[0]["SEVERITY"].ToString();
                    }
                    else
                    {
                        obSpec.SpecName = "";
                        obSpec.Severity = "";
                    }
                }
                else
                {
                    obSpec.SpecName = "";
                    obSpec.Severity = "";
                }
                return obSpec;
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
        }

        /// <summary>
        /// Returns SEVERITY of the first SPECMASTER row with the given spec name, or an empty
        /// string when no row matches.
        /// </summary>
        public string GetSeverityFromSpec(string strSpecName)
        {
            string severity = string.Empty;
            string sql = string.Empty;
            try
            {
                sql = "SELECT SEVERITY FROM SPECMASTER WHERE SPECNAME='" + DataFunctions.FixSingleQuotes4SQL(strSpecName) + "'";
                object objSeverity = theConnection.ExecuteScalar(CommandType.Text, sql);
                if (objSeverity != null)
                {
                    severity = Convert.ToString(objSeverity);
                }
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            return severity;
        }

        /// <summary>
        /// Checks one entry against the RESULTSPECS rows of the given object type and settles its
        /// outcome. Each spec row gets its outcome through GetSpecMaster and ValidateSpecType, and
        /// the values are copied into that row's VIOLVALUE and VIOLTYPE columns. The priority pass
        /// then chooses among rows with a nonzero VIOLTYPE. When no row violates, the entry keeps
        /// the outcome left by the last spec row and EnumSeverity is not set.
        /// </summary>
        private bool ValidateResult(int iListIndex, string ResultSpec_ObjectType)
        {
            try
            {
                // Cleared first so that an entry with no spec rows or no usable result skips the
                // priority pass instead of reusing the previous entry's table.
                ds_SpecName = null;
                if (TheResultList[iListIndex].RESULT != null)
                {
                    strResult = TheResultList[iListIndex].RESULT.ToString();
                    // A blank result such as "  " is not checked and records VIOLVALUE "" and
                    // VIOLTYPE 0.
                    if (strResult != null && strResult.Trim() != "")
                    {
                        ds_SpecName = GetResultSpec(TheResultList[iListIndex].SAMPNO, TheResultList[iListIndex].ACODE, TheResultList[iListIndex].ANALYTE, ResultSpec_ObjectType);
                        // With no spec rows for the sample, code and analyte nothing is checked,
                        // the priority pass is skipped and the entry keeps its prior outcome.
                        if (ds_SpecName != null && ds_SpecName.Tables[0].Rows.Count != 0)
                        {
                            // Columns added without a type hold strings, which is why the
                            // selection below compares VIOLTYPE with the text '0' rather than a
                            // number.
                            ds_SpecName.Tables[0].Columns.Add("VIOLVALUE");
                            ds_SpecName.Tables[0].Columns.Add("VIOLTYPE");
                            ds_SpecName.Tables[0].Columns.Add("PRIORITY");
                            ds_SpecName.Tables[0].Columns.Add("SEVERITY");
                            foreach (DataRow drSpecName in ds_SpecName.Tables[0].Rows)
                            {
                                // Reset before each row so ValidateSpecType starts from null and
                                // 0; a row whose spec type matches no case there therefore records
                                // no violation.
                                TheResultList[iListIndex].VIOLVALUE = null;
                                TheResultList[iListIndex].VIOLTYPE = 0;
                                strSpecName = "";
                                strTextvalue = "";
                                intNumvalue1 = 0;
                                intNumvalue2 = 0;

                                strTextvalue = drSpecName["TEXTVALUE"].ToString();

                                decimal dblVal = 0;
                                // The limit is parsed with the current culture before it is
                                // converted, so a value such as "abc" leaves it at 0 instead of
                                // throwing.
                                if (drSpecName["NUMVALUE1"] != DBNull.Value && drSpecName["NUMVALUE1"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE1"]), out dblVal))
                                    intNumvalue1 = Convert.ToDecimal(drSpecName["NUMVALUE1"], CultureInfo.CurrentCulture);
                                if (drSpecName["NUMVALUE2"] != DBNull.Value && drSpecName["NUMVALUE2"] != null  && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE2"]), out dblVal))
                                    intNumvalue2 = Convert.ToDecimal(drSpecName["NUMVALUE2"], CultureInfo.CurrentCulture);

                                strSpecName = drSpecName["SPECNAME"].ToString();
                                if (strSpecName != null && strSpecName != "")
                                {
                                    // GetSpecMaster must run first, since it sets strSpecType and
                                    // fills this row's PRIORITY and SEVERITY. When SPECMASTER has
                                    // no row for the name the check is skipped and the row records
                                    // null and 0.
                                    if (GetSpecMaster(strSpecName))
                                        ValidateSpecType(iListIndex);

                                    // Every row with a spec name keeps its own outcome here,
                                    // because the entry's fields are overwritten by the next row.
                                    drSpecName["VIOLVALUE"] = TheResultList[iListIndex].VIOLVALUE;
                                    drSpecName["VIOLTYPE"] = TheResultList[iListIndex].VIOLTYPE;
                                }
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
                    // Each stored RESULT row is checked in turn and the spec rows are reloaded
                    // each time, so the spec table left for the priority pass is the one built for
                    // the last non-blank row.
                    foreach (DataRow dr_Result in ds_Result.Tables[0].Rows)
                    {
                        // strResult takes the stored value; the entry's RESULT field is not filled
                        // in.
                        strResult = dr_Result["RESULT"].ToString();
                        if (strResult != null && strResult.Trim() != "")
                        {
                            ds_SpecName = GetResultSpec(TheResultList[iListIndex].SAMPNO, TheResultList[iListIndex].ACODE, TheResultList[iListIndex].ANALYTE, ResultSpec_ObjectType);
                            if (ds_SpecName != null && ds_SpecName.Tables[0].Rows.Count != 0)
                            {
                                ds_SpecName.Tables[0].Columns.Add("VIOLVALUE");
                                ds_SpecName.Tables[0].Columns.Add("VIOLTYPE");
                                ds_SpecName.Tables[0].Columns.Add("PRIORITY");
                                ds_SpecName.Tables[0].Columns.Add("SEVERITY");
                                foreach (DataRow drSpecName in ds_SpecName.Tables[0].Rows)
                                {
                                    TheResultList[iListIndex].VIOLVALUE = null;
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                    strSpecName = "";
                                    strTextvalue = "";
                                    intNumvalue1 = 0;
                                    intNumvalue2 = 0;

                                    strTextvalue = drSpecName["TEXTVALUE"].ToString();

                                    decimal dblVal = 0;
                                    if (drSpecName["NUMVALUE1"] != DBNull.Value && drSpecName["NUMVALUE1"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE1"]), out dblVal))
                                        intNumvalue1 = Convert.ToDecimal(drSpecName["NUMVALUE1"], CultureInfo.CurrentCulture);
                                    if (drSpecName["NUMVALUE2"] != DBNull.Value && drSpecName["NUMVALUE2"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE2"]), out dblVal))
                                        intNumvalue2 = Convert.ToDecimal(drSpecName["NUMVALUE2"], CultureInfo.CurrentCulture);

                                    strSpecName = drSpecName["SPECNAME"].ToString();
                                    if (strSpecName != null && strSpecName != "")
                                    {
                                        if (GetSpecMaster(strSpecName))
                                            ValidateSpecType(iListIndex);

                                        drSpecName["VIOLVALUE"] = TheResultList[iListIndex].VIOLVALUE;
                                        drSpecName["VIOLTYPE"] = TheResultList[iListIndex].VIOLTYPE;
                                    }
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
                // For example, with violating rows whose PRIORITY texts are "10", "2" and "2", the
                // numeric ordering below puts a "2" first, where the text sort alone would start
                // with "10".
                if (ds_SpecName != null && ds_SpecName.Tables[0].Rows.Count != 0)
                {
                    // PRIORITY is a string column, so the selected rows are then ordered by its
                    // numeric value, and the first row's priority is the one used.
                    DataRow[] drPriority = ds_SpecName.Tables[0].Select("VIOLTYPE <> '0'", "PRIORITY ASC");
                    drPriority = drPriority.OrderBy(r => { decimal p; return decimal.TryParse(r["PRIORITY"].ToString(), out p) ? p : decimal.MaxValue; }).ToArray();
                    try
                    {
                        // With two or more violations, keep only those sharing the first priority.
                        // If that still leaves more than one, keep only the H-severity ones, if any.
                        if (drPriority != null && drPriority.Length > 1)
                        {
                            // The selection below keeps only the violating rows at that priority.
                            string priCriteria = "VIOLTYPE <> '0' AND PRIORITY = " + drPriority[0]["PRIORITY"].ToString();
                            // This second Select has no sort, so drPriority[0] below is the first
                            // matching row in table order rather than the first of the ordered
                            // array.
                            drPriority = ds_SpecName.Tables[0].Select(priCriteria);
                            if (drPriority.Length > 1)
                            {
                                // Among equal-priority violations, H severity wins: exactly one H
                                // row is used as it is, no H row leaves the first equal-priority
                                // row in use, and several H rows go to GetVoilationType, which
                                // picks by where the numeric result falls.
                                priCriteria = priCriteria + " AND SEVERITY = 'H'";
                                DataRow[] drHigh = ds_SpecName.Tables[0].Select(priCriteria);
                                if (drHigh.Length != 0)
                                    drPriority = drHigh;
                                if (drHigh.Length > 1)
                                {
                                    GetVoilationType(iListIndex, drPriority, strResult);
                                }
                                else
                                {
                                    // VIOLVALUE is read back as text and VIOLTYPE is converted
                                    // back from its string column.
                                    TheResultList[iListIndex].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                                    TheResultList[iListIndex].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                                    TheResultList[iListIndex].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                                }
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                                TheResultList[iListIndex].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                                TheResultList[iListIndex].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                            }
                        }
                        else if (drPriority.Length == 1)
                        {
                            // A single violation is taken as it stands, whatever its severity.
                            TheResultList[iListIndex].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                            TheResultList[iListIndex].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                            TheResultList[iListIndex].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Matching ignores case, so "h" gives H; any other text, including an empty one, gives L.
        /// </summary>
        private Severity GetSeverityAsDatabase(string strSeverity)
        {
            switch (strSeverity.ToUpper())
            {
                case "H":
                    return Severity.H;
                case "M":
                    return Severity.M;
                case "L":
                    return Severity.L;
                default:
                    return Severity.L;
            }
        }

        /// <summary>
        /// Settles a tie between several H-severity violations of equal priority by placing the
        /// numeric result against the LSPEC, LWARN, UWARN and USPEC limits found among those rows.
        /// The result text is read from the strResult field.
        /// </summary>
        private void GetVoilationType(int index, DataRow[] drPriority, string result)
        {
            try
            {
                // -1 marks a limit not present among the tied rows, so a limit whose NUMVALUE1 is
                // exactly -1 is treated as absent as well.
                decimal lspec_val = -1, lwarn_val = -1, usepc_val = -1, uwarn_val = -1;
                string PriOne;
                decimal value;
                // Only rows named LSPEC, LWARN, UWARN or USPEC set a limit. A NUMVALUE1 that does
                // not parse, a null one included, becomes 0 rather than -1, so that limit still
                // takes part, at zero.
                for (int i = 0; i < drPriority.Length; i++)
                {
                    switch (drPriority[i]["SPECNAME"].ToString())
                    {
                        case "LSPEC":
                            lspec_val = decimal.TryParse(Convert.ToString(drPriority[i]["NUMVALUE1"]), out value) ? Convert.ToDecimal(drPriority[i]["NUMVALUE1"], CultureInfo.CurrentCulture) : decimal.Zero;
                            break;
                        case "LWARN":
                            lwarn_val = decimal.TryParse(Convert.ToString(drPriority[i]["NUMVALUE1"]), out value) ? Convert.ToDecimal(drPriority[i]["NUMVALUE1"].ToString(), CultureInfo.CurrentCulture) : decimal.Zero;
                            break;
                        case "TARGET":
                            PriOne = drPriority[i]["TEXTVALUE"].ToString();
                            break;
                        case "UWARN":
                            uwarn_val = decimal.TryParse(Convert.ToString(drPriority[i]["NUMVALUE1"]), out value) ? Convert.ToDecimal(drPriority[i]["NUMVALUE1"].ToString(), CultureInfo.CurrentCulture) : decimal.Zero;
                            break;
                        case "USPEC":
                            usepc_val = decimal.TryParse(Convert.ToString(drPriority[i]["NUMVALUE1"]), out value) ? Convert.ToDecimal(drPriority[i]["NUMVALUE1"].ToString(), CultureInfo.CurrentCulture) : decimal.Zero;
                            break;
                        default:
                            break;
                    }

                }
                try
                {
                    // Parsed with the invariant culture; a result such as "<5" throws here, and
                    // the catch below records no violation with severity L.
                    decimal numericResult = Convert.ToDecimal(strResult, CultureInfo.InvariantCulture);
                    string sPriOne;
                    // The bands are tested in this order. With LSPEC 5 and LWARN 8, a result of 6
                    // gives LWARN and 4 gives LSPEC; with UWARN 20 and USPEC 25, 22 gives UWARN
                    // and 30 gives USPEC. A result between LWARN and UWARN, such as 10, matches
                    // none.
                    if (numericResult < lwarn_val && numericResult >= lspec_val && lwarn_val != -1 && lspec_val != -1)
                    {
                        sPriOne = "LWARN";
                    }
                    else if (numericResult < lspec_val && lspec_val != -1)
                    {
                        // Also reached when LWARN is absent, so with only LSPEC 5 a result of 3
                        // still gives LSPEC.
                        sPriOne = "LSPEC";
                    }
                    else if (numericResult > uwarn_val && numericResult <= usepc_val && uwarn_val != -1 && usepc_val != -1)
                    {
                        sPriOne = "UWARN";
                    }
                    else if (numericResult > usepc_val && usepc_val != -1)
                    {
                        sPriOne = "USPEC";
                    }
                    else
                    {
                        sPriOne = "";
                    }
                    if (sPriOne != "")
                    {
                        string strcriteria = "SPECNAME = '" + sPriOne.ToUpper() + "'";
                        // The chosen row is looked up by name in the whole spec table and its
                        // first match is used; if no row has that name the indexing throws and the
                        // catch records no violation.
                        drPriority = ds_SpecName.Tables[0].Select(strcriteria);
                        TheResultList[index].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                        TheResultList[index].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                        TheResultList[index].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                    }
                    else
                    {
                        // A tie in which no band matches, for instance when every tied row is a
                        // text spec, ends with no violation at all.
                        TheResultList[index].VIOLVALUE = "";
                        TheResultList[index].VIOLTYPE = 0;
                        TheResultList[index].EnumSeverity = Severity.L;

                    }
                }
                catch
                {
                    TheResultList[index].VIOLVALUE = "";
                    TheResultList[index].VIOLTYPE = 0;
                    TheResultList[index].EnumSeverity = Severity.L;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Compares strResult with the current spec row and writes VIOLVALUE and VIOLTYPE on the
        /// entry, relying on strSpecType, strSpecName, strTextvalue and the two limits set
        /// beforehand. It has three paths: a result that parses as a number, one that is &lt; or
        /// &gt; followed by a number, and any other text. Each path handles its own subset of spec
        /// types, and a type a path does not handle leaves the entry as the caller reset it.
        /// </summary>
        private void ValidateSpecType(int iListIndex)
        {
            try
            {
                bool blnResultNumber = true;
                bool blnSpecNumeric = true;
                bool blnResultGTLT = true;
                
                decimal dblVal = 0;

                try
                {
                    blnResultNumber = true;
                    // NumberStyles.Any with the invariant culture accepts forms such as " 12",
                    // "1,000" (read as 1000) and "1e3"; dblVal keeps the parsed number for the
                    // RANGE and WINDOW checks.
                    if (!decimal.TryParse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture, out dblVal))
                        blnResultNumber = false;
                    // A leading < or > followed by a number, e.g. "<0.5", sets blnResultGTLT,
                    // while "<abc" or "12" clears it. An empty string would throw on Substring and
                    // the catch clears both flags.
                    if (strResult.Substring(0, 1) == "<" || strResult.Substring(0, 1) == ">")
                    {
                        if(!decimal.TryParse(strResult.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out dblVal))
                            blnResultGTLT = false;
                    }
                    else
                    {
                        blnResultGTLT = false;
                    }
                }
                catch
                {
                    blnResultNumber = false;

                    blnResultGTLT = false;
                }


                // The numeric path comes first, so a result that parses as a whole number never
                // reaches the < and > handling.
                if (blnResultNumber)
                {
                    switch (strSpecType)
                    {
                        // Flags a result strictly between NUMVALUE1 and NUMVALUE2 and records
                        // NUMVALUE2. With 1 and 10, a result of 5 is flagged with "10", while 1
                        // and 10 themselves are not.
                        case "RANGE":
                            if (intNumvalue1 < dblVal && intNumvalue2 > dblVal)
                            {
                                TheResultList[iListIndex].VIOLVALUE = intNumvalue2.ToString();
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // The same test with both ends included: with 1 and 10, a result of 10 is
                        // flagged.
                        case "RANGEI":
                            if (intNumvalue1 <= dblVal && intNumvalue2 >= dblVal)
                            {
                                TheResultList[iListIndex].VIOLVALUE = intNumvalue2.ToString();
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // The same strict test as RANGE.
                        case "WINDOW":
                            if (intNumvalue1 < dblVal && intNumvalue2 > dblVal)
                            {
                                TheResultList[iListIndex].VIOLVALUE = intNumvalue2.ToString();
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // The same inclusive test as RANGEI.
                        case "WINDOWI":
                            if (intNumvalue1 <= dblVal && intNumvalue2 >= dblVal)
                            {
                                TheResultList[iListIndex].VIOLVALUE = intNumvalue2.ToString();
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // Applies only to rows named LSPEC, LWARN, USPEC or UWARN; any other name
                        // leaves the entry at null and 0.
                        case "EQ":
                            if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                            {
                                // The match is textual: NUMVALUE1 is formatted with the current
                                // culture and compared with the raw result. A limit read as 5.00
                                // gives "5.00", which does not equal a result of "5", and a
                                // culture with a comma separator formats 5.5 as "5,5".
                                if (intNumvalue1.ToString() == strResult)
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                            {
                                if (intNumvalue1.ToString() == strResult)
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            break;

                        // Flags any result whose text differs from the formatted NUMVALUE1, under
                        // the same textual rules as EQ; a result of "5" against a limit read as
                        // 5.00 is flagged.
                        case "NEQ":
                            if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                            {
                                if (intNumvalue1.ToString() != strResult)
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                            {
                                if (intNumvalue1.ToString() != strResult)
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            break;

                        case "LTE":
                            if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                            {
                                // LTE flags a result at or above the limit. For example, with a
                                // limit of 10, a result of 10 or 12 is flagged. The result is
                                // reparsed with the invariant culture, as in the parse above.
                                if (intNumvalue1 <= decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 <= decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            break;

                        // GTE flags a result at or below NUMVALUE1: with a limit of 10, results of
                        // 10 and 8 are flagged and 12 is not. The lower and upper spec names share
                        // this test.
                        case "GTE":
                            if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 >= decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 >= decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            break;

                        // LT flags a result strictly above NUMVALUE1: with a limit of 10, a result
                        // of 12 is flagged and 10 is not.
                        case "LT":
                            if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 < decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 < decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            break;

                        // GT flags a result strictly below NUMVALUE1: with a limit of 10, a result
                        // of 8 is flagged and 10 is not.
                        case "GT":
                            if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 > decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                            {
                                if (intNumvalue1 > decimal.Parse(strResult, NumberStyles.Any, CultureInfo.InvariantCulture))
                                {
                                    TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                    if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    else
                                        TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            } break;

                        // A numeric result never violates ISCONTAINED; the containment test runs
                        // only in the text path below.
                        case "ISCONTAINED":
                            TheResultList[iListIndex].VIOLVALUE = "";
                            TheResultList[iListIndex].VIOLTYPE = 0;
                            break;

                        // Trimmed texts are compared without regard to case, and a mismatch
                        // records the spec text. A numeric result is compared as text too, so
                        // "5.0" does not match a spec text of "5".
                        case "MATCH":
                            if (strResult.Trim().ToUpper().CompareTo(strTextvalue.Trim().ToUpper()) != 0)
                            {
                                TheResultList[iListIndex].VIOLVALUE = strTextvalue;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // The reverse of MATCH: equal texts are flagged.
                        case "NOTMATCH":
                            if (strResult.Trim().ToUpper().CompareTo(strTextvalue.Trim().ToUpper()) == 0)
                            {
                                TheResultList[iListIndex].VIOLVALUE = strTextvalue;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        case "PICKLIST":
                            // CheckInPickList returns true when the result is found in a pick
                            // list, and also when ANL_LIST has no row for the code. So under
                            // PICKLIST, a code with no list configured passes.
                            if (!CheckInPickList(iListIndex))
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // Flags a result that CheckInPickList reports as found. Because that
                        // method also returns true when ANL_LIST has no row for the code, such a
                        // code is flagged here.
                        case "NOTPICKLIST":
                            if (CheckInPickList(iListIndex))
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        // The spec text is uppercased and split on single spaces, and the trimmed,
                        // uppercased result must equal one token. With "POS NEG", a result of
                        // "neg" passes and "weak" is flagged with the result recorded. Double
                        // spaces produce empty tokens, which a non-blank result never equals.
                        case "IMMLIST":
                            string[] immList = strTextvalue.ToUpper().Split(' ');
                            bool inImmList = false;
                            for (int i = 0; i < immList.Length; i++)
                            {
                                if (immList[i].CompareTo(strResult.Trim().ToUpper()) == 0)
                                {
                                    inImmList = true;
                                    break;
                                }
                            }
                            if (inImmList)
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;

                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            break;

                        // The reverse of IMMLIST: a result equal to one of the tokens is flagged.
                        case "NOTIMMLIST":
                            string[] notImmList = strTextvalue.ToUpper().Split(' ');
                            bool inNotImmList = false;
                            for (int i = 0; i < notImmList.Length; i++)
                            {
                                if (notImmList[i].CompareTo(strResult.Trim().ToUpper()) == 0)
                                {
                                    inNotImmList = true;
                                    break;
                                }
                            }
                            if (!inNotImmList)
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;

                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            break;
                        // DISPLAY records the result with VIOLTYPE 0, so the priority pass, which
                        // selects only nonzero types, never picks it.
                        case "DISPLAY":
                            TheResultList[iListIndex].VIOLVALUE = strResult;
                            TheResultList[iListIndex].VIOLTYPE = 0;
                            break;
                    }
                }
                else if (blnResultGTLT)
                {
                    // Only the four comparison types handle a qualified result; any other type
                    // leaves the entry at null and 0.
                    switch (strSpecType)
                    {
                        case "LTE":
                        case "LT":
                            // LTE and LT act on ">x" only, and both use an inclusive test: with a
                            // limit of 10, ">10" and ">12" are flagged and ">5" is not. A "<x"
                            // result here records nothing.
                            if (strResult.Substring(0, 1) == ">")
                            {
                                strResultGTLT = strResult.Substring(1, strResult.Length - 1);
                                if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                                {
                                    if (intNumvalue1 <= decimal.Parse(strResultGTLT, NumberStyles.Any, CultureInfo.InvariantCulture))
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                        if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                        else
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    }
                                    else
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = "";
                                        TheResultList[iListIndex].VIOLTYPE = 0;
                                    }
                                }
                                else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                                {
                                    if (intNumvalue1 <= decimal.Parse(strResultGTLT, NumberStyles.Any, CultureInfo.InvariantCulture))
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                        if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                        else
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    }
                                    else
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = "";
                                        TheResultList[iListIndex].VIOLTYPE = 0;
                                    }
                                }
                            }
                            break;

                        case "GTE":
                        case "GT":
                            // GTE and GT act on "<x" only, again inclusively: with a limit of 10,
                            // "<10" and "<8" are flagged and "<20" is not.
                            if (strResult.Substring(0, 1) == "<")
                            {
                                strResultGTLT = strResult.Substring(1, strResult.Length - 1);
                                if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.LWARN.ToString()) == 0)
                                {
                                    if (intNumvalue1 >= decimal.Parse(strResultGTLT, NumberStyles.Any, CultureInfo.InvariantCulture))
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                        if (strSpecName.CompareTo(SpecName.LSPEC.ToString()) == 0)
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                        else
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    }
                                    else
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = "";
                                        TheResultList[iListIndex].VIOLTYPE = 0;
                                    }
                                }
                                else if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0 || strSpecName.CompareTo(SpecName.UWARN.ToString()) == 0)
                                {
                                    if (intNumvalue1 >= decimal.Parse(strResultGTLT, NumberStyles.Any, CultureInfo.InvariantCulture))
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = intNumvalue1.ToString();
                                        if (strSpecName.CompareTo(SpecName.USPEC.ToString()) == 0)
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                        else
                                            TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    }
                                    else
                                    {
                                        TheResultList[iListIndex].VIOLVALUE = "";
                                        TheResultList[iListIndex].VIOLTYPE = 0;
                                    }
                                }
                            }
                            break;
                    }

                }
                else
                {
                    // Decides whether the spec text itself is a number, because ISCONTAINED checks
                    // only when it is not.
                    blnSpecNumeric = true;
                    if (!decimal.TryParse(strTextvalue, NumberStyles.Any, CultureInfo.InvariantCulture, out dblVal))
                        blnSpecNumeric = false;


                    switch (strSpecType)
                    {
                        case "ISCONTAINED":
                            if (!blnSpecNumeric)
                            {
                                // Flags a result not found as a substring of the spec text, both
                                // trimmed and uppercased. With "RED GREEN BLUE", "green" passes
                                // and so does "EEN", while "pink" is flagged with the spec text
                                // recorded.
                                if (!strTextvalue.Trim().ToUpper().Contains(strResult.Trim().ToUpper()))
                                {
                                    TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                                    TheResultList[iListIndex].VIOLVALUE = strTextvalue;
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = "";
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                }
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }

                            break;

                        case "MATCH":
                            if (strResult.Trim().ToUpper().CompareTo(strTextvalue.Trim().ToUpper()) != 0)
                            {
                                TheResultList[iListIndex].VIOLVALUE = strTextvalue;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        case "NOTMATCH":
                            if (strResult.Trim().ToUpper().CompareTo(strTextvalue.Trim().ToUpper()) == 0)
                            {
                                TheResultList[iListIndex].VIOLVALUE = strTextvalue;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        case "PICKLIST":
                            if (!CheckInPickList(iListIndex))
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        case "NOTPICKLIST":
                            if (CheckInPickList(iListIndex))
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;
                            }
                            break;

                        case "IMMLIST":
                            string[] immList = strTextvalue.ToUpper().Split(' ');
                            bool inImmList = false;
                            for (int i = 0; i < immList.Length; i++)
                            {
                                if (immList[i].CompareTo(strResult.Trim().ToUpper()) == 0)
                                {
                                    inImmList = true;
                                    break;
                                }
                            }
                            if (inImmList)
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;

                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            break;

                        case "NOTIMMLIST":
                            string[] notImmList = strTextvalue.ToUpper().Split(' ');
                            bool inNotImmList = false;
                            for (int i = 0; i < notImmList.Length; i++)
                            {
                                if (notImmList[i].CompareTo(strResult.Trim().ToUpper()) == 0)
                                {
                                    inNotImmList = true;
                                    break;
                                }
                            }
                            if (!inNotImmList)
                            {
                                TheResultList[iListIndex].VIOLVALUE = "";
                                TheResultList[iListIndex].VIOLTYPE = 0;

                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = strResult;
                                TheResultList[iListIndex].VIOLTYPE = GetVoilationTypeFromSpecMaster(strSpecName.Trim());
                            }
                            break;

                        // In this path DISPLAY records an empty VIOLVALUE rather than the result.
                        case "DISPLAY":
                            TheResultList[iListIndex].VIOLVALUE = "";
                            TheResultList[iListIndex].VIOLTYPE = 0;
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// True only for text that parses whole as an int in the current culture: "-3" passes,
        /// while "1.5" and "" do not.
        /// </summary>
        public static Boolean IsNumeric(string stringToTest)
        {
            int result;
            return int.TryParse(stringToTest, out result);
        }

        /// <summary>
        /// Returns the numeric violation type for a spec name, taken first from the SPECMASTER
        /// table held by the repository from Instance() and matched on the uppercased name, and
        /// otherwise from the database. No row in either place gives 0, since Convert.ToInt32 turns
        /// a null into 0, and the priority pass treats type 0 as no violation.
        /// </summary>
        private int GetVoilationTypeFromSpecMaster(string strSpecname)
        {
            string sql = string.Empty;
            try
            {
                object ovType = null;
                DataRow[] drResult = null;
                // The repository table is used only when it exists and has rows; otherwise
                // drResult stays null and the query path runs.
                if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository != null)
                {
                    if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"] != null)
                    {
                        if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"].Rows.Count > 0)
                        {
                            drResult = SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"].Select("SPECNAME = '" + strSpecname.ToUpper() + "'");
                        }
                    }
                }
                if (drResult != null && drResult.Length>0)
                {
                    ovType = drResult[0]["VIOLTYPE"];
                }
                else
                {
                    sql = "SELECT VIOLTYPE FROM SPECMASTER WHERE SPECNAME = '" + DataFunctions.FixSingleQuotes4SQL(strSpecname.ToUpper()) + "'";
                    ovType = theConnection.ExecuteScalar(CommandType.Text, sql);
                }

                return Convert.ToInt32(ovType, CultureInfo.CurrentCulture);
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
        }

        /// <summary>
        /// Loads RESULTSPECS rows for an object type, object id and analysis code. An empty analyte
        /// drops the ANALYTENAME condition, so rows for every analyte of the code come back.
        /// </summary>
        private DataSet GetResultSpec(string ObjectId, string Acode, string Analyte, string ResultSpec_ObjectType)
        {
            ObjectId = DataFunctions.FixSingleQuotes4SQL(ObjectId);
            Acode = DataFunctions.FixSingleQuotes4SQL(Acode);
            Analyte = DataFunctions.FixSingleQuotes4SQL(Analyte);
            DataSet dsResultSpecs = null;
            string sql = string.Empty;
            try
            {
                if (Analyte.CompareTo("") == 0)
                    sql = "SELECT * FROM RESULTSPECS WHERE OBJECTTYPE = '" + ResultSpec_ObjectType.Trim() + "' AND OBJECTID = '" + ObjectId + "' AND ANALYSISCODE='" + Acode + "'";
                else
                    sql = "SELECT * FROM RESULTSPECS WHERE OBJECTTYPE = '" + ResultSpec_ObjectType.Trim() + "' AND OBJECTID = '" + ObjectId + "' AND ANALYSISCODE='" + Acode + "' AND ANALYTENAME = '" + Analyte + "'";
                dsResultSpecs = theConnection.ExecuteDataSet(CommandType.Text, sql);
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            return dsResultSpecs;
        }

        /// <summary>
        /// Finds the SPECMASTER row for a spec name, in the repository table first and the database
        /// second, and returns whether one exists. On a hit it copies PRIORITY and SEVERITY into
        /// the first row of ds_SpecName with that name and sets strSpecType for ValidateSpecType.
        /// The repository lookup uses the name as given, while GetVoilationTypeFromSpecMaster
        /// uppercases it.
        /// </summary>
        private bool GetSpecMaster(string Specname)
        {
            bool blnRet = false;
            string sql = string.Empty;
            try
            {
                DataSet dsSpecMaster = null;
                DataRow[] drResult = null;
                if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository != null)
                {
                    if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"] != null)
                    {
                        if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"].Rows.Count > 0)
                        {
                            drResult = SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"].Select("SPECNAME = '" + Specname + "'");
                        }
                    }
                }

                if (drResult != null && drResult.Length > 0)
                {
                    // Only the first spec row with this name receives PRIORITY and SEVERITY, so
                    // when two rows share a spec name the second keeps an empty priority and sorts
                    // last in the priority pass.
                    DataRow[] drSpecName = ds_SpecName.Tables[0].Select("SPECNAME = '" + Specname + "'");

                    if (drSpecName.Length != 0)
                    {
                        drSpecName[0]["PRIORITY"] = drResult[0]["PRIORITY"].ToString();
                        drSpecName[0]["SEVERITY"] = drResult[0]["SEVERITY"].ToString();
                        strSpecType = drResult[0]["SPECTYPE"].ToString();
                    }
                    // True even when no spec row matched the name, in which case strSpecType keeps
                    // its previous value.
                    blnRet = true;
                }
                else
                {
                    // Reached when the repository table is missing, empty or lacks the name; a
                    // database hit is copied in the same way.
                    sql = "SELECT * FROM SPECMASTER WHERE SPECNAME = '" + DataFunctions.FixSingleQuotes4SQL(Specname) + "'";
                    dsSpecMaster = theConnection.ExecuteDataSet(CommandType.Text, sql);

                    if (dsSpecMaster != null && dsSpecMaster.Tables[0].Rows.Count > 0)
                    {
                        DataRow[] drSpecName = ds_SpecName.Tables[0].Select("SPECNAME = '" + Specname + "'");

                        if (drSpecName.Length != 0)
                        {
                            drSpecName[0]["PRIORITY"] = dsSpecMaster.Tables[0].Rows[0]["PRIORITY"].ToString();
                            drSpecName[0]["SEVERITY"] = dsSpecMaster.Tables[0].Rows[0]["SEVERITY"].ToString();
                            strSpecType = dsSpecMaster.Tables[0].Rows[0]["SPECTYPE"].ToString();
                        }
                        blnRet = true;
                    }
                }
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
            return blnRet;
        }

        /// <summary>
        /// Reports whether the result appears in a pick list named in ANL_LIST for the entry's
        /// analysis code. It tries the RLT_TYPE, RLT2_TYPE and QUAL_TYPE values of the first row in
        /// that order and stops at the first hit. It also returns true when ANL_LIST has no row for
        /// the code, and false when any step throws.
        /// </summary>
        private bool CheckInPickList(int ResultListindex)
        {
            DataSet ds = null;
            string sql = "SELECT RLT_TYPE,RLT2_TYPE,QUAL_TYPE FROM ANL_LIST WHERE ACODE = '" + DataFunctions.FixSingleQuotes4SQL(TheResultList[ResultListindex].ACODE) + "'";
            try
            {
                ds = theConnection.ExecuteDataSet(CommandType.Text, sql);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    string strResultPL_TYPE = ds.Tables[0].Rows[0]["RLT_TYPE"].ToString();
                    string strResult2PL_TYPE = ds.Tables[0].Rows[0]["RLT2_TYPE"].ToString();
                    string strQualPL_TYPE = ds.Tables[0].Rows[0]["QUAL_TYPE"].ToString();

                    if (!IsResultFromPickList(strResultPL_TYPE))
                    {
                        if (!IsResultFromPickList(strResult2PL_TYPE))
                        {
                            if (!IsResultFromPickList(strQualPL_TYPE))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the trimmed strResult as an item of the named pick list. The name is expected
        /// to contain a colon: "PL:COLORS" queries list "COLORS", and "A:B:C" uses "B". A name
        /// without a colon makes the index fail, and the rethrown exception becomes false in
        /// CheckInPickList. A blank result, a blank name or no connection gives false.
        /// </summary>
        private bool IsResultFromPickList(string PickListName)
        {
            string sql = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(strResult.Trim()) && !string.IsNullOrEmpty(PickListName))
                {
                    PickListName = PickListName.Split(':')[1].Trim();
                    if (theConnection != null)
                    {
                        try
                        {
                            // A query failure here is swallowed and reported as false.
                            sql = "SELECT PLITEM,PLNAME FROM PICKLISTS WHERE PLNAME ='" + DataFunctions.FixSingleQuotes4SQL(PickListName) + "' AND PLITEM = '" + DataFunctions.FixSingleQuotes4SQL(strResult.Trim()) + "'";
                            object pick = theConnection.ExecuteScalar(CommandType.Text, sql);
                            if (pick == null)
                            {
                                return false;
                            }
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
                return false;
            }
            catch (Exception exc)
            {
                if (!exc.Data.Contains("LASTSQL"))
                    exc.Data.Add("LASTSQL", sql);
                else
                {
                    if (exc.Data["LASTSQL"] == null)
                        exc.Data["LASTSQL"] = sql;
                }
                throw exc;
            }
        }
        
        /// <summary>
        /// Checks one entry against the caller-supplied spec table held in ds_SpecName, for
        /// ValidateSample(DataTable). Unlike the two-argument overload it neither reloads nor
        /// clears ds_SpecName, so the same spec rows serve every entry and their outcome columns
        /// are overwritten each time.
        /// </summary>
        private bool ValidateResult(int iListIndex)
        {
            try
            {
                if (TheResultList[iListIndex].RESULT != null)
                {
                    strResult = TheResultList[iListIndex].RESULT.ToString();
                    if (strResult != null && strResult.Trim() != "")
                    {
                        if (ds_SpecName != null && ds_SpecName.Tables[0].Rows.Count != 0)
                        {
                            // The outcome columns are added on the first entry only; later entries
                            // reuse them, and each row with a spec name has its values replaced.
                            if (!ds_SpecName.Tables[0].Columns.Contains("VIOLVALUE"))
                            {
                                ds_SpecName.Tables[0].Columns.Add("VIOLVALUE");
                                ds_SpecName.Tables[0].Columns.Add("VIOLTYPE");
                                ds_SpecName.Tables[0].Columns.Add("PRIORITY");
                                ds_SpecName.Tables[0].Columns.Add("SEVERITY");
                            }
                            foreach (DataRow drSpecName in ds_SpecName.Tables[0].Rows)
                            {
                                TheResultList[iListIndex].VIOLVALUE = null;
                                TheResultList[iListIndex].VIOLTYPE = 0;
                                strSpecName = "";
                                strTextvalue = "";
                                intNumvalue1 = 0;
                                intNumvalue2 = 0;

                                strTextvalue = drSpecName["TEXTVALUE"].ToString();

                                decimal dblVal = 0;
                                if (drSpecName["NUMVALUE1"] != DBNull.Value && drSpecName["NUMVALUE1"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE1"]), out dblVal))
                                    intNumvalue1 = Convert.ToDecimal(drSpecName["NUMVALUE1"], CultureInfo.CurrentCulture);
                                if (drSpecName["NUMVALUE2"] != DBNull.Value && drSpecName["NUMVALUE2"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE2"]), out dblVal))
                                    intNumvalue2 = Convert.ToDecimal(drSpecName["NUMVALUE2"], CultureInfo.CurrentCulture);

                                strSpecName = drSpecName["SPECNAME"].ToString();
                                if (strSpecName != null && strSpecName != "")
                                {
                                    if (GetSpecMaster(strSpecName))
                                        ValidateSpecType(iListIndex);

                                    drSpecName["VIOLVALUE"] = TheResultList[iListIndex].VIOLVALUE;
                                    drSpecName["VIOLTYPE"] = TheResultList[iListIndex].VIOLTYPE;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A blank result is recorded as no violation. The shared spec rows still
                        // hold the previous entry's outcome, so the priority step is skipped.
                        TheResultList[iListIndex].VIOLVALUE = "";
                        TheResultList[iListIndex].VIOLTYPE = 0;
                        return true;
                    }
                }
                else
                {
                    // Walks ds_Result as the two-argument overload does, so ds_Result must already
                    // hold the RESULT rows to check.
                    foreach (DataRow dr_Result in ds_Result.Tables[0].Rows)
                    {
                        strResult = dr_Result["RESULT"].ToString();
                        if (strResult != null && strResult.Trim() != "")
                        {
                            if (ds_SpecName != null && ds_SpecName.Tables[0].Rows.Count != 0)
                            {
                                ds_SpecName.Tables[0].Columns.Add("VIOLVALUE");
                                ds_SpecName.Tables[0].Columns.Add("VIOLTYPE");
                                ds_SpecName.Tables[0].Columns.Add("PRIORITY");
                                ds_SpecName.Tables[0].Columns.Add("SEVERITY");
                                foreach (DataRow drSpecName in ds_SpecName.Tables[0].Rows)
                                {
                                    TheResultList[iListIndex].VIOLVALUE = null;
                                    TheResultList[iListIndex].VIOLTYPE = 0;
                                    strSpecName = "";
                                    strTextvalue = "";
                                    intNumvalue1 = 0;
                                    intNumvalue2 = 0;

                                    strTextvalue = drSpecName["TEXTVALUE"].ToString();

                                    decimal dblVal = 0;
                                    if (drSpecName["NUMVALUE1"] != DBNull.Value && drSpecName["NUMVALUE1"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE1"]), out dblVal))
                                        intNumvalue1 = Convert.ToDecimal(drSpecName["NUMVALUE1"], CultureInfo.CurrentCulture);
                                    if (drSpecName["NUMVALUE2"] != DBNull.Value && drSpecName["NUMVALUE2"] != null && decimal.TryParse(Convert.ToString(drSpecName["NUMVALUE2"]), out dblVal))
                                        intNumvalue2 = Convert.ToDecimal(drSpecName["NUMVALUE2"], CultureInfo.CurrentCulture);

                                    strSpecName = drSpecName["SPECNAME"].ToString();
                                    if (strSpecName != null && strSpecName != "")
                                    {
                                        if (GetSpecMaster(strSpecName))
                                            ValidateSpecType(iListIndex);

                                        drSpecName["VIOLVALUE"] = TheResultList[iListIndex].VIOLVALUE;
                                        drSpecName["VIOLTYPE"] = TheResultList[iListIndex].VIOLTYPE;
                                    }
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
                // The same priority and severity selection as the two-argument overload, run over
                // the shared spec table.
                if (ds_SpecName != null && ds_SpecName.Tables[0].Rows.Count != 0)
                {
                    // PRIORITY is a string column here too, so the rows are ordered by its numeric
                    // value.
                    DataRow[] drPriority = ds_SpecName.Tables[0].Select("VIOLTYPE <> '0'", "PRIORITY ASC");
                    drPriority = drPriority.OrderBy(r => { decimal p; return decimal.TryParse(r["PRIORITY"].ToString(), out p) ? p : decimal.MaxValue; }).ToArray();
                    try
                    {
                        if (drPriority != null && drPriority.Length > 1)
                        {
                            string priCriteria = "VIOLTYPE <> '0' AND PRIORITY = " + drPriority[0]["PRIORITY"].ToString();
                            drPriority = ds_SpecName.Tables[0].Select(priCriteria);
                            if (drPriority.Length > 1)
                            {
                                priCriteria = priCriteria + " AND SEVERITY = 'H'";
                                DataRow[] drHigh = ds_SpecName.Tables[0].Select(priCriteria);
                                if (drHigh.Length != 0)
                                    drPriority = drHigh;
                                if (drHigh.Length > 1)
                                {
                                    GetVoilationType(iListIndex, drPriority, strResult);
                                }
                                else
                                {
                                    TheResultList[iListIndex].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                                    TheResultList[iListIndex].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                                    TheResultList[iListIndex].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                                }
                            }
                            else
                            {
                                TheResultList[iListIndex].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                                TheResultList[iListIndex].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                                TheResultList[iListIndex].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                            }
                        }
                        else if (drPriority.Length == 1)
                        {
                            TheResultList[iListIndex].VIOLVALUE = drPriority[0]["VIOLVALUE"].ToString();
                            TheResultList[iListIndex].VIOLTYPE = Convert.ToInt32(drPriority[0]["VIOLTYPE"], CultureInfo.CurrentCulture);
                            TheResultList[iListIndex].EnumSeverity = GetSeverityAsDatabase(drPriority[0]["SEVERITY"].ToString());
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
