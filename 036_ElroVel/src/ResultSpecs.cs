/*
 * Reads every row of RLTSPECS and splits its spec cells into Specs for two child engines. Rows
 * whose LOCCODE starts with '&' feed the AnalysisSpecs child and all others feed the LocationSpecs
 * child. AddSpecs then asks each child to write its list. LoadSpecs does nothing, Validate()
 * returns false and Validate(DataTable) returns true, so this class only fills and writes specs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace ElroVel
{
    public class ResultSpecs:SpecEngine
    {
        private List<Result> theResultList;
        public List<Result> TheResultList
        {
            get { return theResultList; }
            set { theResultList = value; }
        }

        private Database theConnection;
        public Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        /// <summary>
        /// Child engines that collect the split specs; the connection-taking constructor creates
        /// both with the same connection.
        /// </summary>
        private LocationSpecs theLocationSpecs = null;
        private AnalysisSpecs theAnalysisSpecs = null;

        public ResultSpecs(Database theConnection):base(theConnection)
        {
            TheConnection = theConnection;
            theResultList = new List<Result>();
            theLocationSpecs = new LocationSpecs(theConnection);
            theAnalysisSpecs = new AnalysisSpecs(theConnection);
        }
        /// <summary>
        /// Leaves the connection and both children null; AddSpecs returns false until TheConnection
        /// is set, and then creates the children.
        /// </summary>
        public ResultSpecs()
        {
            theResultList = new List<Result>();
        }
        /// <summary>
        /// Reads RLTSPECS into the two children and then runs their AddSpecs. Returns true only if
        /// both children return true, and false with no connection.
        /// </summary>
        public override bool AddSpecs()
        {
            try
            {
                if (theConnection != null)
                {
                    // The children are created only if missing, so ones built by the constructor
                    // keep their own connection even if TheConnection was changed later.
                    if (theLocationSpecs == null)
                        theLocationSpecs = new LocationSpecs(theConnection);
                    if (theAnalysisSpecs == null)
                        theAnalysisSpecs = new AnalysisSpecs(theConnection);
                    try
                    {
                        if (ReadRLTSPECS())
                        {
                            // Short-circuits: if the location child returns false, the analysis
                            // child never writes its specs.
                            if (theLocationSpecs.AddSpecs() && theAnalysisSpecs.AddSpecs())
                                return true;
                            else
                                return false;
                        }
                        // Reached only when ReadRLTSPECS returns false, which it does only without
                        // a connection.
                        return true;
                    }
                    catch(Exception e)
                    {
                        throw e;
                    }
                    finally
                    {
                        // Clears only this object's connection; each child clears its own in its
                        // AddSpecs.
                        if (theConnection != null)
                            theConnection = null;
                    }
                }
                return false;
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

        public override void LoadSpecs()
        {
            
        }

        public override bool Validate()
        {
            return false;
        }
        public override bool Validate(DataTable dtSpecs)
        {
            return true;
        }

        /// <summary>
        /// Builds Specs from every RLTSPECS row, using the columns at ordinals 3 to 7 as spec
        /// values. Returns true after all rows are read and false when there is no connection.
        /// Parse failures other than FormatException are rethrown with the SELECT as LASTSQL.
        /// </summary>
        private bool ReadRLTSPECS()
        {
            string thesql = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    thesql = "SELECT * FROM RLTSPECS";
                    DataSet theRLTSPECS = theConnection.ExecuteDataSet(CommandType.Text, thesql);
                    foreach (DataRow row in theRLTSPECS.Tables[0].Rows)
                    {
                        // An '&' prefix on LOCCODE sends this row's specs to the analysis child;
                        // any other code goes to the location child.
                        if (row["LOCCODE"].ToString().StartsWith("&"))
                        {
                            // Each non-empty cell in the five columns at ordinals 3 to 7 becomes
                            // its own Spec named after that column in upper case. A row with
                            // values 5, blank, abc, NULL and 2.5 gives three Specs: two numeric
                            // and one text.
                            for (int i = 3; i < 8; i++)
                            {
                                // A NULL cell holds DBNull, not null, so it passes this check; its
                                // ToString is an empty string, which the next check skips.
                                if (row[i] != null)
                                {
                                    if (row[i].ToString().CompareTo("") != 0)
                                    {
                                        Spec newSpec = new Spec();
                                        newSpec.ObjectID = row["LOCCODE"].ToString();
                                        newSpec.Acode = row["ACODE"].ToString();
                                        newSpec.AnlName = row["ANLNAME"].ToString();
                                        try
                                        {
                                            newSpec.SpecName = theRLTSPECS.Tables[0].Columns[i].ColumnName.ToUpper();
                                            // Values that parse as decimals go into NumValue1, and
                                            // anything else is kept as TextValue. Parsing uses the
                                            // invariant culture, so a dot is always the decimal mark.
                                            newSpec.NumValue1 = decimal.Parse(Convert.ToString(row[i], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                        }
                                        catch (FormatException)
                                        {
                                            newSpec.SpecName = theRLTSPECS.Tables[0].Columns[i].ColumnName.ToUpper();
                                            newSpec.TextValue = row[i].ToString();
                                        }
                                        // hSec must parse as an integer; a non-integer throws
                                        // outside the inner try and ends the whole read.
                                        newSpec.HSec = int.Parse(row["hSec"].ToString());
                                        theAnalysisSpecs.TheSpecs.TheSpecList.Add(newSpec);
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 3; i < 8; i++)
                            {
                                if (row[i] != null)
                                {
                                    if (row[i].ToString().CompareTo("") != 0)
                                    {
                                        Spec newSpec = new Spec();
                                        newSpec.ObjectID = row["LOCCODE"].ToString();
                                        newSpec.Acode = row["ACODE"].ToString();
                                        newSpec.AnlName = row["ANLNAME"].ToString();
                                        try
                                        {
                                            newSpec.SpecName = theRLTSPECS.Tables[0].Columns[i].ColumnName.ToUpper();
                                            newSpec.NumValue1 = decimal.Parse(Convert.ToString(row[i], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                        }
                                        catch (FormatException)
                                        {
                                            // Text cells keep their raw string in TextValue, so
                                            // the child AddSpecs uses the INSERT with TEXTVALUE
                                            // for them.
                                            newSpec.SpecName = theRLTSPECS.Tables[0].Columns[i].ColumnName.ToUpper();
                                            newSpec.TextValue = row[i].ToString();
                                        }
                                        newSpec.HSec = int.Parse(row["hSec"].ToString());
                                        theLocationSpecs.TheSpecs.TheSpecList.Add(newSpec);
                                    }
                                }
                            }

                        }
                    }
                    // Reached after every row, including when RLTSPECS is empty.
                    return true;
                }
                return false;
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
        }
    }
}
