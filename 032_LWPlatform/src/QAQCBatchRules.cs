/*
 * Builds SQL condition fragments for sample and analysis status, and checks whether every row of a
 * QA/QC batch's sample and analysis join meets a given condition. ExecuteRule runs the join twice,
 * once unfiltered and once with the condition added. When the condition mentions ANALYSIS, both
 * runs are first limited to the batch's listed analysis codes. It reports a match when the two row
 * counts are equal, and meanwhile merges each passing sample number and its distinct analysis
 * codes into the caller's list. ExecuteBatchQuery binds the batch name for every query.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using static LWPlatform.Error;

namespace LWPlatform
{
    public class QAQCBatchRules
    {
        /// <summary>
        /// Each fragment refers to SAMPLE.SSTATUS or ANALYSIS.ASTATUS, both of which the join in
        /// ExecuteRule exposes, so any of them can be passed as its queryCriteria.
        /// </summary>
        public string SampleInPendingState()
        {
            return "SAMPLE.SSTATUS = 'I'";
        }

        public string SampleNotInPendingState()
        {
            return "SAMPLE.SSTATUS <> 'I'";
        }

        public string SampleInCompletedState()
        {
            return "SAMPLE.SSTATUS = 'C'";
        }

        public string SampleNotInCompletedState()
        {
            return "SAMPLE.SSTATUS <> 'C'";
        }

        public string SampleInValidatedState()
        {
            return "SAMPLE.SSTATUS = 'V'";
        }

        public string SampleNotInValidatedState()
        {
            return "SAMPLE.SSTATUS <> 'V'";
        }

        public string SampleInReportedState()
        {
            return "SAMPLE.SSTATUS = 'R'";
        }

        public string SampleNotInReportedState()
        {
            return "SAMPLE.SSTATUS <> 'R'";
        }

        /// <summary>
        /// Analysis status is compared as a number, unlike the quoted single-character sample
        /// status codes above.
        /// </summary>
        public string AnalysisInPendingState()
        {
            return "ANALYSIS.ASTATUS = 0";
        }

        public string AnalysisNotInPendingState()
        {
            return "ANALYSIS.ASTATUS <> 0";
        }

        public string AnalysisInCompletedState()
        {
            return "ANALYSIS.ASTATUS = 1";
        }

        public string AnalysisNotInCompletedState()
        {
            return "ANALYSIS.ASTATUS <> 1";
        }

        /// <summary>
        /// check sample criteria
        /// </summary>
        public bool ExecuteRule(string qaqcBatchName, string queryCriteria, List<System.Dynamic.ExpandoObject> data)
        {
            StringBuilder strSQL = new StringBuilder();

            Database database = null;

            DataSet dataset = new DataSet();

            string analysisSqlCriteria = string.Empty;

            dynamic dynamicAnalysis = null;

            bool isQCBatchCriteriaMatch = false;

            DataSet analysisList = null;

            try
            {
                database = LogonInfo.CreateDatabase();

                // The one provider-specific placeholder is reused in all three queries;
                // ExecuteBatchQuery supplies its value each time.
                string batchNameParameter = database.BuildParameterName("BatchName");

                // The check is case-sensitive; criteria without ANALYSIS leave analysisList null,
                // so no ACODE filter is added below.
                if (queryCriteria.Contains("ANALYSIS"))
                {
                    strSQL.Length = 0;

                    strSQL.Append("SELECT DISTINCT BATCH_ANALYSES FROM BATCHSAMPS ");

                    strSQL.Append("WHERE BATCH_NAME = " + batchNameParameter + " ");

                    analysisList = ExecuteBatchQuery(database, strSQL.ToString(), qaqcBatchName);
                }

                strSQL.Length = 0;

                strSQL.Append("SELECT BATCH_SAMPNO, ANALYSIS.ACODE  FROM BATCHSAMPS ");

                strSQL.Append("INNER JOIN SAMPLE ON BATCHSAMPS.BATCH_SAMPNO = SAMPLE.SAMPNO ");

                strSQL.Append("INNER JOIN ANALYSIS ON ANALYSIS.SAMPNO = SAMPLE.SAMPNO ");

                strSQL.Append("WHERE BATCH_NAME = " + batchNameParameter + " ");

                // Snapshot of the join before the caller's criteria is appended; it becomes the
                // unfiltered query whose row count is the baseline.
                analysisSqlCriteria = strSQL.ToString();

                if (!string.IsNullOrEmpty(queryCriteria))
                {
                    // The criteria text goes into the SQL as is; the parentheses keep any OR
                    // inside it from escaping the BATCH_NAME filter.
                    strSQL.Append(" AND (" + queryCriteria + ")");
                }

                if (analysisList != null && analysisList.Tables.Count > 0 && analysisList.Tables[0].Rows.Count > 0)
                {
                    string analysisCriteria = string.Empty;

                    foreach (DataRow dr in analysisList.Tables[0].Rows)
                    {
                        // A BATCH_ANALYSES value holds space-separated codes, with single quotes
                        // doubled for use inside SQL literals; for example "CU FE" splits into CU
                        // and FE.
                        string[] analysisCodeList = dr[0].ToString().Replace("'", "''").Split(' ');

                        if (string.IsNullOrEmpty(analysisCriteria))
                        {
                            analysisCriteria = analysisCodeList.Length > 0 ? string.Join(", ", analysisCodeList) : dr.ToString();
                        }
                        else
                        {
                            analysisCriteria += ", " + (analysisCodeList.Length > 0 ? string.Join(", ", analysisCodeList) : dr.ToString());
                        }
                    }

                    // For example, rows "CU FE" and "PB" accumulate to "CU, FE, PB", which becomes
                    // 'CU', 'FE', 'PB'.
                    analysisCriteria = ("'" + analysisCriteria.Replace(", ", "', '") + "'");

                    strSQL.Append(" AND (ANALYSIS.ACODE IN (" + analysisCriteria + "))");

                    // The same code filter goes on the unfiltered query so that both row counts
                    // cover the same analyses.
                    analysisSqlCriteria = analysisSqlCriteria + " AND (ANALYSIS.ACODE IN (" + analysisCriteria + "))";
                }

                DataSet criteriaResources = ExecuteBatchQuery(database, analysisSqlCriteria, qaqcBatchName);

                using (dataset = ExecuteBatchQuery(database, strSQL.ToString(), qaqcBatchName))
                {
                    if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in dataset.Tables[0].Rows)
                        {
                            // Each item already in data must carry a SampNo key, or the indexer
                            // throws and the method logs the error and returns false.
                            var result = data.FirstOrDefault(p => ((IDictionary<string, object>)p)["SampNo"].Equals(row["BATCH_SAMPNO"].ToString()));

                            // An unseen sample gets a new entry that starts with this row's
                            // analysis code.
                            if (result == null)
                            {
                                dynamicAnalysis = new System.Dynamic.ExpandoObject();

                                dynamicAnalysis.SampNo = row["BATCH_SAMPNO"].ToString();
                                dynamicAnalysis.AnalysisList = new List<System.Dynamic.ExpandoObject>();

                                dynamic anaInfo = new System.Dynamic.ExpandoObject();

                                anaInfo.Acode = row["ACODE"].ToString();

                                dynamicAnalysis.AnalysisList.Add(anaInfo);

                                data.Add(dynamicAnalysis);
                            }
                            else
                            {
                                dynamicAnalysis = result;

                                // A known sample without an AnalysisList gets one seeded with this
                                // row's code.
                                if (!((IDictionary<string, object>)result).TryGetValue("AnalysisList", out object existingAnalysisList) || existingAnalysisList == null)
                                {
                                    dynamicAnalysis.AnalysisList = new List<System.Dynamic.ExpandoObject>();

                                    dynamic anaInfo = new System.Dynamic.ExpandoObject();

                                    anaInfo.Acode = row["ACODE"].ToString();

                                    dynamicAnalysis.AnalysisList.Add(anaInfo);
                                }
                                else if (((List<System.Dynamic.ExpandoObject>)dynamicAnalysis.AnalysisList).FirstOrDefault(x => ((IDictionary<string, object>)x)["Acode"].Equals(row["ACODE"].ToString())) == null)
                                {
                                    // A code is added only when absent, so a code repeated across
                                    // rows is listed once per sample.
                                    dynamic anaInfo = new System.Dynamic.ExpandoObject();

                                    anaInfo.Acode = row["ACODE"].ToString();

                                    dynamicAnalysis.AnalysisList.Add(anaInfo);
                                }
                            }
                        }
                    }

                    if (criteriaResources != null && dataset != null)
                    {
                        // Equal counts mean the criteria excluded no row; for example, 6 baseline
                        // rows with 6 passing gives true and 5 passing gives false. An empty batch
                        // gives 0 equals 0 and also counts as a match.
                        if (criteriaResources.Tables.Count > 0 && dataset.Tables.Count > 0 && criteriaResources.Tables[0].Rows.Count == dataset.Tables[0].Rows.Count)
                        {
                            isQCBatchCriteriaMatch = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries already merged into data before the failure remain there.
                ex.LogErrorToDB(SECURITY_LEVEL.PUBLIC.ToString(), LOG_TYPE.ERROR.ToString());

                return false;
            }

            return isQCBatchCriteriaMatch;
        }

        private static DataSet ExecuteBatchQuery(Database database, string sql, string batchName)
        {
            DbCommand command = database.GetSqlStringCommand(sql);

            // Binds the batch name to the placeholder that ExecuteRule builds into each query.
            database.AddInParameter(command, "BatchName", DbType.String, batchName);

            return database.ExecuteDataSet(command);
        }
    }
}
