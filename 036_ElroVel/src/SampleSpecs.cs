/*
 * Moves sample specifications between the RESULTSPECS table and the inherited TheSpecs list, and
 * hands validation to ValidateSampleSpecs. AddSpecs inserts each listed Spec, while LoadSpecs
 * reads every SAMPLE row back and completes it from SPECMASTER. Both Validate overloads give the
 * validator this instance's connection and result list. All four act only while Use_62_Platform is
 * true, and each clears the connection in a finally block, so an instance serves one database
 * operation unless TheConnection is set again. AddSpecs and LoadSpecs rethrow failures with the
 * SQL being run stored under the exception's "LASTSQL" Data key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace ElroVel
{
    public class SampleSpecs : SpecEngine
    {
        /// <summary>
        /// This class only hands the list to ValidateSampleSpecs; none of its own code adds entries
        /// to it.
        /// </summary>
        List<Result> theResultList;
        /// <summary>
        /// Kept apart from the private connection in SpecEngine; every method here reads this
        /// field, and each sets it to null when done, leaving the base class's copy untouched.
        /// </summary>
        Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection;
        public List<Result> TheResultList
        {
            get { return theResultList; }
            set { theResultList = value; }
        }
        
        public Microsoft.Practices.EnterpriseLibrary.Data.Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        /// <summary>
        /// Passing the connection to the base constructor also makes SpecEngine look up the
        /// USE_62_PLATFORM setting, so that lookup can throw from here.
        /// </summary>
        public SampleSpecs(Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection)
            : base(theConnection)
        {
            TheConnection = theConnection;
            theResultList = new List<Result>();
        }

        /// <summary>
        /// Leaves the connection null and Use_62_Platform at its default true, so AddSpecs returns
        /// false and LoadSpecs does nothing until TheConnection is set.
        /// </summary>
        public SampleSpecs()
        {
            theResultList = new List<Result>();
        }

        /// <summary>
        /// Returns true once every spec has been inserted, and false when the platform flag is off
        /// or no connection is set; an empty list still returns true and clears the connection.
        /// </summary>
        public override bool AddSpecs()
        {
            // Declared outside the try so both catch blocks can report the statement being built
            // or run when the failure happened; it stays empty if the failure comes before the
            // first statement is built.
            string szSQL = "";
            try
            {
                if (Use_62_Platform)
                {
                    if (theConnection != null)
                    {
                        try
                        {
                            for (int i = 0; i < TheSpecs.TheSpecList.Count; i++)
                            {
                                szSQL = "";
                                // A null TextValue picks the numeric form, which leaves TEXTVALUE
                                // out of the column list; any non-null text, even an empty string,
                                // picks the text form.
                                if (TheSpecs.TheSpecList[i].TextValue == null)// The Spec is a Numeric Spec
                                {
                                    // The two numbers go in as quoted literals formatted with the
                                    // invariant culture, so 2.5M becomes '2.5' even where the
                                    // current culture writes 2,5; the string fields go through
                                    // named parameters instead.
                                    szSQL = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2,HSEC) " +
                                             "VALUES ('SAMPLE'," + theConnection.BuildParameterName("OBJECTID") + "," + theConnection.BuildParameterName("SPECNAME") + "," +
                                                     theConnection.BuildParameterName("ANALYSISCODE") + "," + theConnection.BuildParameterName("ANALYTENAME") + "," +
                                                     theConnection.BuildParameterName("RESULTPART") + ",'" + TheSpecs.TheSpecList[i].NumValue1.ToString(System.Globalization.CultureInfo.InvariantCulture) + "','" +
                                                     TheSpecs.TheSpecList[i].NumValue2.ToString(System.Globalization.CultureInfo.InvariantCulture) + "','" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                }
                                else // The Spec is a Text Spec
                                {
                                    szSQL = "INSERT INTO RESULTSPECS (OBJECTTYPE, OBJECTID, SPECNAME, ANALYSISCODE, ANALYTENAME, RESULTPART, NUMVALUE1, NUMVALUE2, TEXTVALUE, HSEC) " +
                                             "VALUES ('SAMPLE'," + theConnection.BuildParameterName("OBJECTID") + "," + theConnection.BuildParameterName("SPECNAME") + "," +
                                                     theConnection.BuildParameterName("ANALYSISCODE") + "," + theConnection.BuildParameterName("ANALYTENAME") + "," +
                                                     theConnection.BuildParameterName("RESULTPART") + ",'" + TheSpecs.TheSpecList[i].NumValue1.ToString(System.Globalization.CultureInfo.InvariantCulture) + "','" +
                                                     TheSpecs.TheSpecList[i].NumValue2.ToString(System.Globalization.CultureInfo.InvariantCulture) + "'," + theConnection.BuildParameterName("TEXTVALUE") + ",'" + TheSpecs.TheSpecList[i].HSec.ToString() + "')";
                                }

                                using (DbCommand aCommand = theConnection.GetSqlStringCommand(szSQL))
                                {
                                    // Null string properties are sent as empty strings, so the
                                    // database receives '' rather than NULL for these columns.
                                    theConnection.AddInParameter(aCommand, "OBJECTID", DbType.String, TheSpecs.TheSpecList[i].ObjectID ?? string.Empty);
                                    theConnection.AddInParameter(aCommand, "SPECNAME", DbType.String, TheSpecs.TheSpecList[i].SpecName ?? string.Empty);
                                    theConnection.AddInParameter(aCommand, "ANALYSISCODE", DbType.String, TheSpecs.TheSpecList[i].Acode ?? string.Empty);
                                    theConnection.AddInParameter(aCommand, "ANALYTENAME", DbType.String, TheSpecs.TheSpecList[i].AnlName ?? string.Empty);
                                    theConnection.AddInParameter(aCommand, "RESULTPART", DbType.String, TheSpecs.TheSpecList[i].ResultPart ?? string.Empty);
                                    // The TEXTVALUE parameter is added only when the statement
                                    // built above names it, keeping parameters and placeholders in
                                    // step.
                                    if (TheSpecs.TheSpecList[i].TextValue != null)
                                        theConnection.AddInParameter(aCommand, "TEXTVALUE", DbType.String, TheSpecs.TheSpecList[i].TextValue);

                                    // The affected-row count is not checked; a statement that
                                    // inserts nothing neither stops the loop nor changes the
                                    // return value.
                                    if (theConnection.ExecuteNonQuery(aCommand) > 0)
                                    { }
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // An existing non-null LASTSQL is kept, so the SQL recorded closest to
                            // the failure survives when the outer catch sees the same exception
                            // again.
                            if (!exp.Data.Contains("LASTSQL"))
                            {
                                exp.Data.Add("LASTSQL", szSQL);
                            }
                            else
                            {
                                if (exp.Data["LASTSQL"] == null)
                                    exp.Data["LASTSQL"] = szSQL;
                            }
                            throw exp;
                        }
                        finally
                        {
                            // Clearing the connection here runs before the return below, so a
                            // successful call also leaves the instance without a connection.
                            if (theConnection != null)
                                theConnection = null;
                        }
                        return true;
                    }
                }
                return false;                
            }
            catch (Exception exp)
            {
                if (!exp.Data.Contains("LASTSQL"))
                {
                    exp.Data.Add("LASTSQL", szSQL);
                }
                else
                {
                    if (exp.Data["LASTSQL"] == null)
                        exp.Data["LASTSQL"] = szSQL;
                }
                throw exp;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
        }

        /// <summary>
        /// Appends to TheSpecs.TheSpecList without clearing it; the RESULTSPECS query selects every
        /// SAMPLE row, not only those for ObjectID.
        /// </summary>
        public override void LoadSpecs()
        {
            if (Use_62_Platform)
            {
                if (theConnection != null)
                {
                    string szSQL = "SELECT * FROM RESULTSPECS WHERE OBJECTTYPE = 'SAMPLE'";
                    try
                    {
                        DataTable dtSpecs = theConnection.ExecuteDataSet(CommandType.Text, szSQL).Tables[0];
                        foreach (DataRow drSpec in dtSpecs.Rows)
                        {
                            Spec aSpec = new Spec();
                            try
                            {
                                aSpec.ResultPart = drSpec["RESULTPART"].ToString();
                                // Parsing the text form with the current culture means a failed
                                // conversion throws and aborts the whole load, while NumValue2
                                // alone falls back to 0 below.
                                aSpec.NumValue1 = Convert.ToDecimal(drSpec["NUMVALUE1"].ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                try
                                {
                                    // A NULL NUMVALUE2 reads as an empty string, which
                                    // Convert.ToDecimal rejects with FormatException, so the value
                                    // becomes 0; other exception types still propagate.
                                    aSpec.NumValue2 = Convert.ToDecimal(drSpec["NUMVALUE2"].ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                }
                                catch (FormatException)
                                {
                                    aSpec.NumValue2 = 0;
                                }
                                // A NULL TEXTVALUE comes back as an empty string rather than null,
                                // so AddSpecs would treat a loaded spec as a text spec if it were
                                // written again.
                                aSpec.TextValue = drSpec["TEXTVALUE"].ToString();
                                // A NULL or non-numeric HSEC throws here and aborts the load.
                                aSpec.HSec = Convert.ToInt32(drSpec["HSEC"].ToString(), System.Globalization.CultureInfo.CurrentCulture);
                                aSpec.SpecDataType = null; //Hardcoded for now, since only Physical specs are there (Sufficient Volume, Insufficient Volume etc.,) so no value2 type value(ex:<5).
                                aSpec.ObjectID = drSpec["OBJECTID"].ToString();
                                aSpec.SpecName = drSpec["SPECNAME"].ToString();
                                aSpec.Acode = drSpec["ANALYSISCODE"].ToString();
                                aSpec.AnlName = drSpec["ANALYTENAME"].ToString();
                            }
                            catch (Exception exp)
                            {
                                if (!exp.Data.Contains("LASTSQL"))
                                {
                                    exp.Data.Add("LASTSQL", szSQL);
                                }
                                else
                                {
                                    if (exp.Data["LASTSQL"] == null)
                                        exp.Data["LASTSQL"] = szSQL;
                                }
                                throw exp;
                            }

                            // One parameterized lookup runs per RESULTSPECS row; if SPECMASTER has
                            // no row for the name, SpecType, UIDesc, Priority and Severity keep
                            // their Spec defaults.
                            string szSQLSpecMaster = "SELECT * FROM SPECMASTER WHERE SPECNAME = " + theConnection.BuildParameterName("SPECNAME");
                            DataTable dtSpecMaster = null;
                            try
                            {
                                using (DbCommand aCommand = theConnection.GetSqlStringCommand(szSQLSpecMaster))
                                {
                                    theConnection.AddInParameter(aCommand, "SPECNAME", DbType.String, drSpec["SPECNAME"].ToString());
                                    using (dtSpecMaster = theConnection.ExecuteDataSet(aCommand).Tables[0])
                                    {
                                        if (dtSpecMaster.Rows.Count > 0)
                                        {
                                            aSpec.SpecType = dtSpecMaster.Rows[0]["SPECTYPE"].ToString();
                                            aSpec.UIDesc = dtSpecMaster.Rows[0]["UIDESCRIPTION"].ToString();
                                            // Only the first matching row is read when several
                                            // share the name.
                                            aSpec.Priority = Convert.ToInt32(dtSpecMaster.Rows[0]["PRIORITY"], System.Globalization.CultureInfo.CurrentCulture);
                                            aSpec.Severity = dtSpecMaster.Rows[0]["SEVERITY"].ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                // Failures in the lookup are tagged with the SPECMASTER statement;
                                // since that value is non-null, the outer catch does not replace
                                // it with the RESULTSPECS query.
                                if (!exp.Data.Contains("LASTSQL"))
                                {
                                    exp.Data.Add("LASTSQL", szSQLSpecMaster);
                                }
                                else
                                {
                                    if (exp.Data["LASTSQL"] == null)
                                        exp.Data["LASTSQL"] = szSQLSpecMaster;
                                }
                                throw exp;
                            }
                            TheSpecs.TheSpecList.Add(aSpec);
                        }
                    }
                    catch (Exception exp)
                    {
                        if (!exp.Data.Contains("LASTSQL"))
                        {
                            exp.Data.Add("LASTSQL", szSQL);
                        }
                        else
                        {
                            if (exp.Data["LASTSQL"] == null)
                                exp.Data["LASTSQL"] = szSQL;
                        }
                        throw exp;
                    }
                    finally
                    {
                        if (theConnection != null)
                            theConnection = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the validator's result when the platform flag is on and true otherwise; the
        /// validator receives this instance's connection before the finally block clears it.
        /// </summary>
        public override bool Validate(DataTable dtSpecs)
        {
            try
            {
                if (Use_62_Platform)
                {
                    // Constructed with whatever connection is currently set, which is already null
                    // after an earlier call on this instance.
                    ValidateSampleSpecs aValidator = new ValidateSampleSpecs(theConnection);
                    aValidator.TheResultList = this.TheResultList;
                    return aValidator.ValidateSample(dtSpecs);
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
            return true;
        }

        /// <summary>
        /// Same flow as the overload above, but calls ValidateSample without a table; it also
        /// returns true when the flag is off.
        /// </summary>
        public override bool Validate()
        {
            try
            {
                if (Use_62_Platform)
                {
                    ValidateSampleSpecs aValidator = new ValidateSampleSpecs(theConnection);
                    aValidator.TheResultList = this.TheResultList;
                    return aValidator.ValidateSample();
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                if (theConnection != null)
                    theConnection = null;
            }
            return true;
        }
    }
}
