/*
 * Dispatches named rules for object types such as SAMPLE, REPORTTEMPLATE and QAQCBATCH to the rule
 * objects held in its fields, and hands anything it does not recognise to LWCustomRules. GetRules
 * lists the available rule names by reflecting over the public methods of the class that matches a
 * type and then appending the custom rule names. CheckRule evaluates one rule against an object's
 * type and key values. GetRuleCriteria returns a QA/QC criteria string for a rule name. Each
 * public method catches its own exceptions, logs them to the database through LWErrorHandler and
 * returns a neutral value (empty array, false or empty string) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Linq.Expressions;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;

namespace LWPlatform
{
    public class LWRules
    {
        

        /// <summary>
        /// The four rule objects are created once per LWRules instance and reused by every call.
        /// objReportTemplate is only reflected over in GetRules and is never invoked.
        /// </summary>
        private SampleRules objSampleRules = new SampleRules();
        private ReportTemplateRules objReportTemplate = new ReportTemplateRules();
        private LWCustomRules objCustomRules = new LWCustomRules();
        private QAQCBatchRules objQAQCBatchRules = new QAQCBatchRules();

        
        /// <summary>
        /// Returns the rule names for an object type. The type is matched case-sensitively, so
        /// "SAMPLE" selects SampleRules but "Sample" does not.
        /// </summary>
        public string[] GetRules(string LWObjectTpye)
        {
            string[] customRuleNames;
            string[] rules;
            MethodInfo[] methods;

            // rules starts as an empty array, so if anything below throws, the catch block returns
            // an empty list rather than partial results.
            System.Collections.ArrayList aRule = new System.Collections.ArrayList();
            rules = (string[])aRule.ToArray(typeof(string));

            try
            {

                // Any type other than the three handled cases keeps LWRules's own public methods
                // as the source of names.
                methods = this.GetType().GetMethods();

                switch (LWObjectTpye)
                {
                    case "SAMPLE":
                        methods = objSampleRules.GetType().GetMethods();
                        break;
                    case "REPORTTEMPLATE":
                        methods = objReportTemplate.GetType().GetMethods();
                        break;
                    case "QAQCBATCH":
                        methods = objQAQCBatchRules.GetType().GetMethods();
                        break;
                }

                foreach (MethodInfo method in methods)
                {
                    // This skips the dispatch methods and the inherited object members. The
                    // LastIndexOf check keeps one entry per name, so an overloaded rule method is
                    // listed only once.
                    if (method.Name != "GetRules" && method.Name != "CheckRule" &&
                        method.Name != "ToString" && method.Name != "GetHashCode" && method.Name != "GetType" &&
                        method.Name != "Equals" && method.Name != "ExecuteRule" &&
                        aRule.LastIndexOf(method.Name.Trim()) < 0)
                    {
                        aRule.Add(method.Name.Trim());
                    }
                }

                // Custom rule names are appended after the reflected ones without the duplicate
                // check, so a name found in both lists appears twice.
                customRuleNames = objCustomRules.GetRules(LWObjectTpye);
                for (int i = 0; i < customRuleNames.GetLength(0); i++)
                {
                    string rule;
                    rule = customRuleNames.GetValue(i).ToString().Trim();

                    aRule.Add(rule);
                }

                rules = (string[])aRule.ToArray(typeof(string));

                return rules;

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return rules;
            }

        }

        
        /// <summary>
        /// Returns true only when the named rule holds. A recognised sample rule on a non-SAMPLE
        /// object returns false immediately instead of falling through to later checks.
        /// queryCriteria and data are used only on the QAQCBATCH path.
        /// </summary>
        public bool CheckRule(string Rule, LWObjects LWObject, string queryCriteria = "", List<System.Dynamic.ExpandoObject> data = null)
        {
            try
            {
                // Rule names match case-insensitively, and the object type is upper-cased the same
                // way, so "Sample" and "SAMPLE" both qualify. A null Rule throws here and ends in
                // the catch, which returns false.
                switch (Rule.ToUpper())
                {
                    case "SAMPAUTOVALIDATED":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampAutoValidated(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString());
                        return false;

                    case "SAMPDONOTREPORT":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampDoNotReport(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString());
                        return false;

                    case "SAMPDONOTINVOICE":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampDoNotInvoice(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString());
                        return false;

                    case "SAMPDONOTVALIDATE":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampDoNotValidate(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString());
                        return false;

                    case "SAMPHASNOPENDINGTEST":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampHasNoPendingTest(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString());
                        return false;
                }

                // For a QAQCBATCH object, any rule name not handled above reaches ExecuteRule. The
                // rule name itself is not passed, so the result depends only on BATCHID,
                // queryCriteria and data, and custom rules are never consulted for these objects.
                if (LWObject.getType.ToUpper() == "QAQCBATCH")
                {
                    return objQAQCBatchRules.ExecuteRule(LWObject.getUniqueKeyValuePair["BATCHID"].ToString(), queryCriteria, data);
                }
                
                // Check Custom Rules
                return objCustomRules.CheckRule(Rule, LWObject);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return false;
            }
        }

        /// <summary>
        /// Uses the same dispatch as the other overload, but passes ConnectionString to the sample
        /// rules. It has no QAQCBATCH branch, so batch objects go straight to the custom rules.
        /// </summary>
        public bool CheckRule(string Rule, LWObjects LWObject, string ConnectionString)
        {
            try
            {
                switch (Rule.ToUpper())
                {
                    case "SAMPAUTOVALIDATED":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampAutoValidated(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString());
                        return false;

                    case "SAMPDONOTREPORT":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampDoNotReport(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString(), ConnectionString);
                        return false;

                    case "SAMPDONOTINVOICE":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampDoNotInvoice(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString(), ConnectionString);
                        return false;

                    case "SAMPDONOTVALIDATE":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampDoNotValidate(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString(), ConnectionString);
                        return false;

                    case "SAMPHASNOPENDINGTEST":
                        if (LWObject.getType.ToUpper() == "SAMPLE")
                            return objSampleRules.SampHasNoPendingTest(LWObject.getUniqueKeyValuePair["SAMPNO"].ToString(), ConnectionString);
                        return false;
                }

                // Check Custom Rules
                return objCustomRules.CheckRule(Rule, LWObject);
            }
            catch (Exception ex)
            {
                // Logs through the overload that takes the message text plus context: the
                // application product name, the executing assembly name twice, this object's
                // ToString, the method name and the connection string.
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString(), 
                    System.Windows.Forms.Application.ProductName,
                    Assembly.GetExecutingAssembly().FullName,
                    Assembly.GetExecutingAssembly().FullName,
                    this.ToString(), 
                    "CheckRule", 
                    ConnectionString);
                return false;
            }
        }


        /// <summary>
        /// Maps a rule name, matched case-insensitively, to the criteria string built by
        /// QAQCBatchRules. For example, "analysisInPendingState" upper-cases to
        /// ANALYSISINPENDINGSTATE and returns AnalysisInPendingState().
        /// </summary>
        public string GetRuleCriteria(string Rule, LWObjects LWObject)
        {
            try
            {
                switch (Rule.ToUpper())
                {
                    case "SAMPLEINPENDINGSTATE":
                        return objQAQCBatchRules.SampleInPendingState();

                    case "SAMPLENOTINPENDINGSTATE":
                        return objQAQCBatchRules.SampleNotInPendingState();

                    case "SAMPLEINCOMPLETEDSTATE":
                        return objQAQCBatchRules.SampleInCompletedState();

                    case "SAMPLENOTINCOMPLETEDSTATE":
                        return objQAQCBatchRules.SampleNotInCompletedState();

                    case "SAMPLEINVALIDATEDSTATE":
                        return objQAQCBatchRules.SampleInValidatedState();

                    case "SAMPLENOTINVALIDATEDSTATE":
                        return objQAQCBatchRules.SampleNotInValidatedState();

                    case "SAMPLEINREPORTEDSTATE":
                        return objQAQCBatchRules.SampleInReportedState();

                    case "SAMPLENOTINREPORTEDSTATE":
                        return objQAQCBatchRules.SampleNotInReportedState();

                    case "ANALYSISINPENDINGSTATE":
                        return objQAQCBatchRules.AnalysisInPendingState();

                    case "ANALYSISNOTINPENDINGSTATE":
                        return objQAQCBatchRules.AnalysisNotInPendingState();

                    case "ANALYSISINCOMPLETEDSTATE":
                        return objQAQCBatchRules.AnalysisInCompletedState();

                    case "ANALYSISNOTINCOMPLETEDSTATE":
                        return objQAQCBatchRules.AnalysisNotInCompletedState();
                }

                // An unrecognised name yields an empty string, the same value returned after an
                // exception, so callers cannot tell the two apart.
                return string.Empty;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return string.Empty;
            }
        }
        


        }
}
