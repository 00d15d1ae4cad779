/*
 * Stores and reloads analysis-level spec rows in the RESULTSPECS table under OBJECTTYPE
 * 'ANALYSIS', and passes validation to one of two validator classes. AddSpecs writes each Spec in
 * the inherited TheSpecs list as one INSERT. LoadSpecs reads every ANALYSIS row back, fills in
 * details from SPECMASTER, and appends the result to that same list. Validate picks
 * ValidateSampleSpecs or ValidateSpecs60 by Use_62_Platform. AddSpecs, LoadSpecs and Validate each
 * set the stored connection to null in a finally block, and failures are rethrown with the SQL
 * text under the exception's LASTSQL data key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace ElroVel
{
    public class AnalysisSpecs:SpecEngine
    {
        /// <summary>
        /// Result list given to the validator in Validate; both constructors start it empty.
        /// </summary>
        private List<Result> theResultList;
        public List<Result> TheResultList
        {
            get { return theResultList; }
            set { theResultList = value; }
        }

        /// <summary>
        /// Connection held by this class apart from the one given to the base constructor;
        /// AddSpecs, LoadSpecs and Validate read it and then clear it.
        /// </summary>
        private Database theConnection;
        public Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        public AnalysisSpecs(Database theConnection):base(theConnection)
        {
            TheConnection = theConnection;
            theResultList = new List<Result>();
        }
        /// <summary>
        /// Leaves the connection null, so AddSpecs returns false and LoadSpecs does nothing until
        /// TheConnection is set.
        /// </summary>
        public AnalysisSpecs()
        {
            theResultList = new List<Result>();
        }
        /// <summary>
        /// Inserts one RESULTSPECS row per spec in TheSpecs.TheSpecList and returns true once every
        /// insert has run; an empty list returns true with no inserts. Returns false without
        /// touching the database when Use_62_Platform is off or no connection is held. The first
        /// insert that fails stops the loop and is rethrown.
        /// </summary>
        public override bool AddSpecs()
        {
            string thesql = "";
            try
            {
                //check code to see if we are in 6.2 mode
                if (Use_62_Platform)
                {
                    if (theConnection != null)
                    {
                        try
                        {
                            for (int i = 0; i < TheSpecs.TheSpecList.Count; i++)
                            {
                                // Reset per spec, so a failure while building a statement is not
                                // reported with the previous spec's SQL.
                                thesql = ""; 
                                // A null TextValue selects the INSERT without a TEXTVALUE column;
                                // any other value, even an empty string, uses the form with it.
                                // Specs filled by LoadSpecs always have a non-null TextValue, so
                                // they take the TEXTVALUE form.
                                if (TheSpecs.TheSpecList[i].TextValue == null)
                                {
                                    // Case-insensitive check for the Msdaora provider in the
                                    // connection string; both branches build the same INSERT, and
                                    // only the ResultPart handling differs.
                                    if (theConnection.ConnectionStringWithoutCredentials.ToUpper().Contains("Provider=Msdaora".ToUpper()))
                                    {
                                        // Under Msdaora a null ResultPart becomes one space on the
                                        // Spec itself, so the statement carries ' ' instead of the
                                        // empty literal FixSingleQuotes4SQL gives for null. The
                                        // change stays on the Spec after the call.
                                        if (TheSpecs.TheSpecList[i].ResultPart == null)
                                            TheSpecs.TheSpecList[i].ResultPart = " ";
                                        // Every value is sent as a quoted literal: text goes
                                        // through FixSingleQuotes4SQL, so a'b is written as
                                        // 'a''b'. The decimals use the invariant culture, so 2.5
                                        // is written as '2.5' under any thread culture.
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2,HSEC) VALUES ('ANALYSIS','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                    }
                                    else
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2,HSEC) VALUES ('ANALYSIS','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                }
                                else
                                {
                                    if (theConnection.ConnectionStringWithoutCredentials.ToUpper().Contains("Provider=Msdaora".ToUpper()))
                                    {
                                        if (TheSpecs.TheSpecList[i].ResultPart == null)
                                            TheSpecs.TheSpecList[i].ResultPart = " ";
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2, TEXTVALUE, HSEC) VALUES ('ANALYSIS','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].TextValue) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                    }
                                    else
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2, TEXTVALUE, HSEC) VALUES ('ANALYSIS','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].TextValue) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                }
                                // The affected-row count changes nothing; only an exception from
                                // ExecuteNonQuery stops the loop.
                                if (theConnection.ExecuteNonQuery(CommandType.Text, thesql) > 0)
                                {
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            // Sets LASTSQL only if no earlier handler did, so the innermost
                            // statement is kept. If the third insert fails, this block stores that
                            // INSERT, and the outer catch finds the key filled and leaves it.
                            if(!e.Data.Contains("LASTSQL"))
                                e.Data.Add("LASTSQL",thesql);
                            else
                            {
                                if(e.Data["LASTSQL"]==null)
                                    e.Data["LASTSQL"]= thesql;
                            }
                            throw e;
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // Exceptions from the insert loop arrive here already tagged and pass through
                // unchanged. Only an exception raised before the loop is tagged here, with an
                // empty thesql.
                if (!e.Data.Contains("LASTSQL"))
                    e.Data.Add("LASTSQL", thesql);
                else
                {
                    if (e.Data["LASTSQL"] == null)
                        e.Data["LASTSQL"] = thesql;
                }
                throw e;
            }
            finally
            {
                // Cleared whatever the outcome, so a second AddSpecs on this instance returns
                // false unless TheConnection is assigned again.
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Appends one Spec per RESULTSPECS row with OBJECTTYPE 'ANALYSIS' to whatever
        /// TheSpecs.TheSpecList already holds. SpecType, UIDesc, Priority and Severity are filled
        /// from the matching SPECMASTER row when there is one. Does nothing when Use_62_Platform is
        /// off or no connection is held.
        /// </summary>
        public override void LoadSpecs()
        {
            if (Use_62_Platform)
            {
                if (theConnection != null)
                {
                    string thesql = "SELECT * FROM RESULTSPECS WHERE OBJECTTYPE = 'ANALYSIS'";
                    try
                    {
                        using (DataTable specDT = theConnection.ExecuteDataSet(CommandType.Text, thesql).Tables[0])
                        {
                            //store results in list.
                            //this list will be processed when validate is called.
                            foreach (DataRow row in specDT.Rows)
                            {
                                Spec aSpec = new Spec();
                                try
                                {
                                    // Cells are turned into text with ToString, so a NULL cell
                                    // becomes an empty string, not null.
                                    aSpec.ResultPart = row["RESULTPART"].ToString();
                                    // The text is parsed with the current culture; an empty
                                    // NUMVALUE1 throws and ends the whole load.
                                    aSpec.NumValue1 = Convert.ToDecimal(row["NUMVALUE1"].ToString(), CultureInfo.CurrentCulture);
                                    try
                                    {
                                        // Unlike NUMVALUE1, a NULL or unparsable NUMVALUE2 is
                                        // allowed: the empty string from a NULL cell raises
                                        // FormatException and the value becomes 0.
                                        aSpec.NumValue2 = Convert.ToDecimal(row["NUMVALUE2"].ToString(), CultureInfo.CurrentCulture);
                                    }
                                    catch (FormatException)
                                    {
                                        aSpec.NumValue2 = 0.0M;
                                    }
                                    aSpec.TextValue = row["TEXTVALUE"].ToString();
                                    // HSEC must hold an integer; an empty cell throws.
                                    aSpec.HSec = Convert.ToInt32(row["HSEC"].ToString(), CultureInfo.CurrentCulture);
                                    aSpec.SpecDataType = null;
                                    aSpec.ObjectID = row["OBJECTID"].ToString();
                                    aSpec.SpecName = row["SPECNAME"].ToString();
                                    aSpec.Acode = row["ANALYSISCODE"].ToString();
                                    aSpec.AnlName = row["ANALYTENAME"].ToString();
                                }
                                catch(Exception e1)
                                {
                                    // Rethrown as it is; the outer catch adds the RESULTSPECS
                                    // query as LASTSQL.
                                    throw e1;
                                }
                                // The spec name is read from the row again, not from aSpec, and
                                // its quotes are doubled before it goes into the query.
                                string theSpecSql = "SELECT * FROM SPECMASTER WHERE SPECNAME = '" + DataFunctions.FixSingleQuotes4SQL(row["SpecName"].ToString()) + "'";
                                DataTable theSpecTypeTable = null;
                                try
                                {
                                    using (theSpecTypeTable = theConnection.ExecuteDataSet(CommandType.Text, theSpecSql).Tables[0])
                                    {
                                        // Only the first matching SPECMASTER row is used; with no
                                        // match, these four fields keep what a new Spec holds.
                                        if (theSpecTypeTable.Rows.Count > 0)
                                        {
                                            aSpec.SpecType = theSpecTypeTable.Rows[0]["SPECTYPE"].ToString();
                                            aSpec.UIDesc = theSpecTypeTable.Rows[0]["UIDESCRIPTION"].ToString();
                                            // The cell object is converted directly, so a NULL
                                            // PRIORITY throws InvalidCastException.
                                            aSpec.Priority = Convert.ToInt32(theSpecTypeTable.Rows[0]["PRIORITY"], CultureInfo.CurrentCulture);
                                            aSpec.Severity = theSpecTypeTable.Rows[0]["SEVERITY"].ToString();
                                        }
                                    }
                                }
                                catch(Exception e2)
                                {
                                    // Tags the SPECMASTER query, so the outer catch keeps this
                                    // statement rather than the RESULTSPECS query.
                                    if (!e2.Data.Contains("LASTSQL"))
                                        e2.Data.Add("LASTSQL", theSpecSql);
                                    else
                                    {
                                        if (e2.Data["LASTSQL"] == null)
                                            e2.Data["LASTSQL"] = theSpecSql;
                                    }
                                    throw e2;
                                }
                                // Added only after both lookups succeed, so a failing row adds
                                // nothing while rows added before it stay in the list.
                                TheSpecs.TheSpecList.Add(aSpec);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (!e.Data.Contains("LASTSQL"))
                            e.Data.Add("LASTSQL", thesql);
                        else
                        {
                            if (e.Data["LASTSQL"] == null)
                                e.Data["LASTSQL"] = thesql;
                        }
                        throw e;
                    }
                    finally
                    {
                        // Cleared after any load, so a later Validate on this instance builds its
                        // validator with a null connection unless TheConnection is assigned again.
                        if (theConnection != null)
                            theConnection = null;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the validator by Use_62_Platform, gives it this instance's connection and result
        /// list, and returns its ValidateAnalysis result. The connection is cleared afterwards in
        /// every case.
        /// </summary>
        public override bool Validate()
        {
            try
            {
                if (Use_62_Platform)
                {
                    ValidateSampleSpecs theValidator = new ValidateSampleSpecs(theConnection);
                    theValidator.TheResultList = TheResultList;
                    return theValidator.ValidateAnalysis();
                }
                else
                {
                    ValidateSpecs60 theValidator = new ValidateSpecs60(theConnection);
                    theValidator.TheResultList = TheResultList;
                    return theValidator.ValidateAnalysis();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Ignores dtSpecs and always reports success.
        /// </summary>
        public override bool Validate(DataTable dtSpecs)
        {
            return true;
        }
    }
}
