/*
 * Stores and reloads location-level spec rows in RESULTSPECS under OBJECTTYPE 'LOCATION', and
 * passes validation to ValidateSampleSpecs or ValidateSpecs60. AddSpecs turns each Spec in the
 * inherited TheSpecs list into one INSERT. LoadSpecs rebuilds Specs from the stored rows plus
 * their SPECMASTER entry and appends them to that list. AddSpecs and LoadSpecs do database work
 * only when Use_62_Platform is set and a connection is held. All three methods clear the
 * connection in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace ElroVel
{
    public class LocationSpecs:SpecEngine
    {
        /// <summary>
        /// Handed to the validator by Validate; starts empty.
        /// </summary>
        private List<Result> theResultList;
        public List<Result> TheResultList
        {
            get { return theResultList; }
            set { theResultList = value; }
        }

        /// <summary>
        /// This class's own copy of the connection, cleared after each AddSpecs, LoadSpecs or
        /// Validate.
        /// </summary>
        private Database theConnection;
        public Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        public LocationSpecs(Database theConnection):base(theConnection)
        {
            TheConnection = theConnection;
            theResultList = new List<Result>();
        }
        /// <summary>
        /// No connection is set here, so AddSpecs returns false and LoadSpecs returns at once until
        /// TheConnection is assigned.
        /// </summary>
        public LocationSpecs()
        {
            theResultList = new List<Result>();
        }
        /// <summary>
        /// Writes one RESULTSPECS row per spec and returns true after all inserts have run,
        /// including for an empty list. Returns false when Use_62_Platform is off or the connection
        /// is null.
        /// </summary>
        public override bool AddSpecs()
        {
            try
            {
                if (Use_62_Platform)
                {
                    if (theConnection != null)
                    {
                        // Declared inside the connection check, so only the inner catch can report
                        // it; the outer catch rethrows without adding LASTSQL.
                        string thesql = "";
                        try
                        {
                            for (int i = 0; i < TheSpecs.TheSpecList.Count; i++)
                            {
                                // Cleared per spec so LASTSQL never shows the previous iteration's
                                // statement.
                                thesql = "";
                                // TextValue null means the INSERT leaves out TEXTVALUE; an empty
                                // string still counts as a value and uses the longer statement.
                                if (TheSpecs.TheSpecList[i].TextValue == null)
                                {
                                    // Both branches build identical SQL; the provider test matters
                                    // only for the ResultPart replacement.
                                    if (theConnection.ConnectionStringWithoutCredentials.ToUpper().Contains("Provider=Msdaora".ToUpper()))
                                    {
                                        // With the Msdaora provider, a null ResultPart is set to a
                                        // single space on the Spec, so the literal becomes ' '
                                        // rather than ''. The Spec keeps that space afterwards.
                                        if (TheSpecs.TheSpecList[i].ResultPart == null)
                                            TheSpecs.TheSpecList[i].ResultPart = " ";
                                        // All values are quoted; text fields have quotes doubled,
                                        // and NumValue1 and NumValue2 are written with the
                                        // invariant culture, so 0.75 stays '0.75' under a
                                        // comma-decimal locale.
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2,HSEC) VALUES ('LOCATION','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                    }
                                    else
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2,HSEC) VALUES ('LOCATION','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                }
                                else
                                {
                                    if (theConnection.ConnectionStringWithoutCredentials.ToUpper().Contains("Provider=Msdaora".ToUpper()))
                                    {
                                        if (TheSpecs.TheSpecList[i].ResultPart == null)
                                            TheSpecs.TheSpecList[i].ResultPart = " ";
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2, TEXTVALUE, HSEC) VALUES ('LOCATION','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].TextValue) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                    }
                                    else
                                        thesql = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2, TEXTVALUE, HSEC) VALUES ('LOCATION','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ObjectID) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].SpecName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].Acode) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].AnlName) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].ResultPart) + "','" + TheSpecs.TheSpecList[i].NumValue1.ToString(CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].NumValue2.ToString(CultureInfo.InvariantCulture) + "','" + DataFunctions.FixSingleQuotes4SQL(TheSpecs.TheSpecList[i].TextValue) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                }
                                // The returned row count is not checked; a failed insert shows up
                                // only as an exception.
                                if (theConnection.ExecuteNonQuery(CommandType.Text, thesql) > 0)
                                {
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            // Sets LASTSQL to the statement being run unless an earlier handler
                            // already set a non-null value.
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
                // No platform flag or no connection: nothing is written.
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // After this, the instance holds no connection; a repeat AddSpecs returns false.
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Reads every RESULTSPECS row with OBJECTTYPE 'LOCATION', builds a Spec from it, adds
        /// SPECMASTER details, and appends it to TheSpecs.TheSpecList on top of any entries already
        /// there. Loading twice, after assigning TheConnection again, would add each row again.
        /// </summary>
        public override void LoadSpecs()
        {
            if (Use_62_Platform)
            {
                if (theConnection != null)
                {
                    string thesql = "SELECT * FROM RESULTSPECS WHERE OBJECTTYPE = 'LOCATION'";
                    
                    try
                    {
                        // The table is not wrapped in a using block here; it is read fully before
                        // the per-row lookups start.
                        DataTable specDT = theConnection.ExecuteDataSet(CommandType.Text, thesql).Tables[0];
                        foreach (DataRow row in specDT.Rows)
                        {
                            //store results in list.
                            //this list will be processed when validate is called.
                            Spec aSpec = new Spec();
                            try
                            {
                                // ToString on a NULL cell gives an empty string, so ResultPart,
                                // TextValue and the name fields are never null after loading.
                                aSpec.ResultPart = row["RESULTPART"].ToString();
                                // Parsed with the current culture; a NULL NUMVALUE1 gives an empty
                                // string and throws, ending the load.
                                aSpec.NumValue1 = Convert.ToDecimal(row["NUMVALUE1"].ToString(), CultureInfo.CurrentCulture);
                                try
                                {
                                    // FormatException, including from an empty cell, falls back to
                                    // 0 for NUMVALUE2 only.
                                    aSpec.NumValue2 = Convert.ToDecimal(row["NUMVALUE2"].ToString(), CultureInfo.CurrentCulture);
                                }
                                catch (FormatException)
                                {
                                    aSpec.NumValue2 = 0.0M;
                                }
                                aSpec.TextValue = row["TEXTVALUE"].ToString();
                                // Must be an integer string; anything else throws.
                                aSpec.HSec = Convert.ToInt32(row["HSEC"].ToString(), CultureInfo.CurrentCulture);
                                aSpec.SpecDataType = null;
                                aSpec.ObjectID = row["OBJECTID"].ToString();
                                aSpec.SpecName = row["SPECNAME"].ToString();
                                aSpec.Acode = row["ANALYSISCODE"].ToString();
                                aSpec.AnlName = row["ANALYTENAME"].ToString();
                            }
                            catch(Exception e1)
                            {
                                // Tags the RESULTSPECS query here, before the outer catch sees the
                                // exception; the outer catch then leaves the key as it is.
                                if (!e1.Data.Contains("LASTSQL"))
                                    e1.Data.Add("LASTSQL", thesql);
                                else
                                {
                                    if (e1.Data["LASTSQL"] == null)
                                        e1.Data["LASTSQL"] = thesql;
                                }
                                throw e1;
                            }
                            // The spec name from the row, with quotes doubled, selects its
                            // SPECMASTER entry.
                            string theSpecSql = "SELECT * FROM SPECMASTER WHERE SPECNAME = '" + DataFunctions.FixSingleQuotes4SQL(row["SpecName"].ToString()) + "'";
                            DataTable theSpecTypeTable = null;
                            try
                            {
                                using (theSpecTypeTable = theConnection.ExecuteDataSet(CommandType.Text, theSpecSql).Tables[0])
                                {
                                    // Only the first SPECMASTER row is read; if none matches, the
                                    // Spec is added without these details.
                                    if (theSpecTypeTable.Rows.Count > 0)
                                    {
                                        aSpec.SpecType = theSpecTypeTable.Rows[0]["SPECTYPE"].ToString();
                                        aSpec.UIDesc = theSpecTypeTable.Rows[0]["UIDESCRIPTION"].ToString();
                                        // A NULL PRIORITY makes Convert throw, which aborts the
                                        // load.
                                        aSpec.Priority = Convert.ToInt32(theSpecTypeTable.Rows[0]["PRIORITY"], CultureInfo.CurrentCulture);
                                        aSpec.Severity = theSpecTypeTable.Rows[0]["SEVERITY"].ToString();
                                    }
                                }
                            }
                            catch(Exception e2)
                            {
                                // Records the SPECMASTER statement so it, not the outer
                                // RESULTSPECS query, ends up in LASTSQL.
                                if (!e2.Data.Contains("LASTSQL"))
                                    e2.Data.Add("LASTSQL", theSpecSql);
                                else
                                {
                                    if (e2.Data["LASTSQL"] == null)
                                        e2.Data["LASTSQL"] = theSpecSql;
                                }
                                throw e2;
                            }
                            // Appended only after both parsing and lookup have succeeded.
                            TheSpecs.TheSpecList.Add(aSpec);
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
                        // The connection is dropped after one load, so Validate afterwards passes
                        // null to the validator unless TheConnection is reset.
                        if (theConnection != null)
                            theConnection = null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs ValidateSampleSpecs when Use_62_Platform is set, otherwise ValidateSpecs60, giving
        /// it the connection and result list and returning its ValidateLocation result. Clears the
        /// connection afterwards.
        /// </summary>
        public override bool Validate()
        {
            try
            {
                if (Use_62_Platform)
                {
                    ValidateSampleSpecs theValidator = new ValidateSampleSpecs(theConnection); 
                    theValidator.TheResultList = TheResultList;
                    return theValidator.ValidateLocation();
                }
                else
                {
                    ValidateSpecs60 theValidator = new ValidateSpecs60(theConnection); 
                    theValidator.TheResultList = TheResultList;
                    return theValidator.ValidateLocation();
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
        /// dtSpecs is not read; the result is always true.
        /// </summary>
        public override bool Validate(DataTable dtSpecs)
        {
            return true;
        }
    }
}
