/*
 * Moves the SPECMASTER master list between the database and the inherited TheSpecs list. AddSpecs
 * inserts one row per listed Spec, and LoadSpecs appends one Spec per table row. Each of these
 * works only while a connection is set and clears it afterwards, so an instance performs one
 * database operation unless TheConnection is assigned again. Unlike SampleSpecs, neither checks
 * Use_62_Platform. The two validate overloads do no checking and return fixed values, and failures
 * carry the SQL being run under the exception's "LASTSQL" Data key.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace ElroVel
{
    public class SpecMaster:SpecEngine
    {
        /// <summary>
        /// Separate from SpecEngine's private connection; the base copy drives the platform lookup
        /// in the constructor, and this one drives every operation here.
        /// </summary>
        Database theConnection;

        public SpecMaster(Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection)
            : base(theConnection)
        {
            TheConnection = theConnection;
        }

        public Microsoft.Practices.EnterpriseLibrary.Data.Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        /// <summary>
        /// Returns true after all inserts and false when no connection is set; an empty list still
        /// returns true and clears the connection.
        /// </summary>
        public override bool AddSpecs()
        {
            string szSQL = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    try
                    {
                        for (int i = 0; i < TheSpecs.TheSpecList.Count; i++)
                        {
                            // Priority and SpecMasterVIOLTYPE are written as quoted
                            // invariant-culture literals, so Priority 3 gives '3'; the four
                            // strings go through named parameters, with nulls sent as empty
                            // strings.
                            szSQL = "INSERT INTO SPECMASTER (SPECNAME, SPECTYPE, UIDESCRIPTION, PRIORITY, SEVERITY, VIOLTYPE) " +
                                     "VALUES (" + theConnection.BuildParameterName("SPECNAME") + "," + theConnection.BuildParameterName("SPECTYPE") + "," +
                                                theConnection.BuildParameterName("UIDESCRIPTION") + ",'" + TheSpecs.TheSpecList[i].Priority.ToString(CultureInfo.InvariantCulture) + "'," +
                                                theConnection.BuildParameterName("SEVERITY") + ",'" + TheSpecs.TheSpecList[i].SpecMasterVIOLTYPE.ToString(CultureInfo.InvariantCulture) + "')";

                            using (DbCommand aCommand = theConnection.GetSqlStringCommand(szSQL))
                            {
                                theConnection.AddInParameter(aCommand, "SPECNAME", DbType.String, TheSpecs.TheSpecList[i].SpecName ?? string.Empty);
                                theConnection.AddInParameter(aCommand, "SPECTYPE", DbType.String, TheSpecs.TheSpecList[i].SpecType ?? string.Empty);
                                theConnection.AddInParameter(aCommand, "UIDESCRIPTION", DbType.String, TheSpecs.TheSpecList[i].UIDesc ?? string.Empty);
                                theConnection.AddInParameter(aCommand, "SEVERITY", DbType.String, TheSpecs.TheSpecList[i].Severity ?? string.Empty);

                                // The row count is ignored; an insert affecting no rows does not
                                // end the loop.
                                if (theConnection.ExecuteNonQuery(aCommand) > 0)
                                { }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // Keeps an existing non-null LASTSQL, so the outer catch does not replace
                        // the statement recorded here.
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
                        // Runs before the return below, so success also leaves the connection
                        // null.
                        if (theConnection != null)
                            theConnection = null;
                    }
                    return true;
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
        /// Appends every SPECMASTER row to TheSpecs.TheSpecList without clearing existing entries;
        /// does nothing when no connection is set.
        /// </summary>
        public override void LoadSpecs()
        {
            if (theConnection != null)
            {
                string szSQL = string.Empty;
                try
                {
                    szSQL = "SELECT * FROM SPECMASTER";
                    DataSet dsSpecs = theConnection.ExecuteDataSet(CommandType.Text, szSQL);
                    foreach (DataRow drSpec in dsSpecs.Tables[0].Rows)
                    {
                        Spec aSpec = new Spec();
                        try
                        {
                            // VIOLTYPE is parsed from its text form, so a NULL column reads as an
                            // empty string and throws, aborting the load.
                            aSpec.SpecMasterVIOLTYPE = Convert.ToInt32(drSpec["VIOLTYPE"].ToString(), CultureInfo.CurrentCulture);
                            aSpec.SpecName = drSpec["SPECNAME"].ToString();
                            aSpec.SpecType = drSpec["SPECTYPE"].ToString();
                            aSpec.UIDesc = drSpec["UIDESCRIPTION"].ToString();
                            // Priority is converted from the raw column value rather than its
                            // text, so a NULL here throws as well.
                            aSpec.Priority = Convert.ToInt32(drSpec["PRIORITY"], CultureInfo.CurrentCulture);
                            aSpec.Severity = drSpec["SEVERITY"].ToString();
                        }
                        catch (Exception exp)
                        {
                            // Row failures are tagged with the SELECT; since that value is
                            // non-null, the outer catch keeps it.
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


        /// <summary>
        /// Returns false without examining anything.
        /// </summary>
        public override bool Validate()
        {
            return false;
        }


        /// <summary>
        /// Returns true without examining the table.
        /// </summary>
        public override bool Validate(DataTable dtSpecs)
        {
            return true;
        }
    }
}
