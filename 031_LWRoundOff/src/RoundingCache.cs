using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWRoundOff
{
    /// <summary>
    /// Holds, for one LWRoundOffCalculation, the rounding details of each analyte looked up and
    /// the result code texts (PICKLISTS RLTCODES), both read from the database once and kept until
    /// ResetRoundOffCache. Without a connection nothing is read: an analyte gets a detail with
    /// empty limits and no figures, and no result code is mapped.
    /// </summary>
    internal class RoundingCache
    {
        private readonly Database theConn;
        private readonly Dictionary<string, AnalyteDetail> theAnalyteDetails = new Dictionary<string, AnalyteDetail>();
        private Dictionary<string, string> rltCodes;

        private RoundingCache(Database theConnection)
        {
            theConn = theConnection;
        }

        public static RoundingCache CreateInstance()
        {
            return new RoundingCache(null);
        }

        public static RoundingCache CreateInstance(Database theConnection)
        {
            return new RoundingCache(theConnection);
        }

        /// <summary>
        /// Result code (PLITEM) to the text shown for it (PLDESCR).
        /// </summary>
        public Dictionary<string, string> RltCodes
        {
            get
            {
                if (rltCodes == null)
                {
                    rltCodes = new Dictionary<string, string>();
                    if (theConn != null)
                    {
                        DataSet dsCodes = theConn.ExecuteDataSet(CommandType.Text,
                            "SELECT PLITEM, PLDESCR FROM PICKLISTS WHERE PLITEMNO <> 0 AND PLNAME = 'RLTCODES'");
                        foreach (DataRow row in dsCodes.Tables[0].Rows)
                        {
                            rltCodes[Convert.ToString(row["PLITEM"])] = Convert.ToString(row["PLDESCR"]);
                        }
                    }
                }
                return rltCodes;
            }
        }

        /// <summary>
        /// Returns the analyte's limits (ANALYTES ANLMDL, ANLPQL) and its analysis' rounding
        /// figures (ANL_LIST SIGFIGS). With useAnalysisLimits, an analyte without its own MDL
        /// takes the analysis' AMDL, as ad hoc analytes (no ANALYTES row) need.
        /// </summary>
        public AnalyteDetail GetAnalyteDetailFromCache(string aCode, string analyteName, bool useAnalysisLimits)
        {
            string key = aCode + "|" + analyteName + "|" + useAnalysisLimits;
            AnalyteDetail theAnalyteDetail;
            if (theAnalyteDetails.TryGetValue(key, out theAnalyteDetail))
            {
                return theAnalyteDetail;
            }

            theAnalyteDetail = new AnalyteDetail { Acode = aCode, Analyte = analyteName, AnlMDL = string.Empty, AnlPQL = string.Empty };
            if (theConn != null)
            {
                // aCode arrives with its quotes doubled for SQL text; parameters take it as typed.
                DbCommand command = theConn.GetSqlStringCommand(
                    "SELECT l.SIGFIGS, l.AMDL, a.ANLMDL, a.ANLPQL FROM ANL_LIST l LEFT JOIN ANALYTES a ON a.ACODE = l.ACODE AND a.ANLNAME = " +
                    theConn.BuildParameterName("ANLNAME") + " WHERE l.ACODE = " + theConn.BuildParameterName("ACODE"));
                theConn.AddInParameter(command, "ANLNAME", DbType.String, analyteName);
                theConn.AddInParameter(command, "ACODE", DbType.String, aCode.Replace("''", "'"));
                DataTable dtDetail = theConn.ExecuteDataSet(command).Tables[0];
                if (dtDetail.Rows.Count > 0)
                {
                    DataRow row = dtDetail.Rows[0];
                    int figures;
                    int.TryParse(Convert.ToString(row["SIGFIGS"]), out figures);
                    theAnalyteDetail.AnalysisRoundingFigures = figures;
                    theAnalyteDetail.AnlMDL = Convert.ToString(row["ANLMDL"]).Trim();
                    theAnalyteDetail.AnlPQL = Convert.ToString(row["ANLPQL"]).Trim();
                    if (useAnalysisLimits && theAnalyteDetail.AnlMDL.Length == 0)
                    {
                        theAnalyteDetail.AnlMDL = Convert.ToString(row["AMDL"]).Trim();
                    }
                }
            }

            theAnalyteDetails[key] = theAnalyteDetail;
            return theAnalyteDetail;
        }

        public void ResetRoundOffCache()
        {
            theAnalyteDetails.Clear();
            rltCodes = null;
        }
    }
}
