/*
 * Looks up a caller-facing label for a field in the SYSMGR table and falls back to the caller's
 * own text when no label is stored. GetLookUpString maps each LookUpFieldType member to one fixed
 * SYSMGROPT key and runs a scalar query through the supplied Database. It turns the result into
 * text. Every exception inside the method is swallowed, including the one for a missing
 * connection, so a failure looks the same as an empty setting: the input string comes back.
 * LookUpFieldType, nested in the class, lists the eight fields that have a key.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;

namespace JalvoNix
{
    /// <summary>
    /// Written to give corresponding parameter in customer portal view
    /// </summary>
    public class DataFieldLookup
    {
        /// <summary>
        /// To get Corresponding parameters of data flush
        /// </summary>
        /// <param name="inputString"> String from where value get compared </param>
        /// <param name="inputStringType">  LookUp </param>
        /// <param name="theCon"> With Database Connection </param>
        /// <returns>Value from database </returns>
        public static string GetLookUpString(string inputString, LookUpFieldType inputStringType, Database theCon)
        {
            // This stays null unless a query actually runs, so the default case and every
            // swallowed failure all end in the fallback below.
            object retval = null;
            try
            {
                // A null connection leads to the throw in the else branch, but the empty catch
                // discards it, so the caller just gets inputString back.
                if (theCon != null)
                {
                    switch (inputStringType)
                    {
                        case LookUpFieldType.LocationCode:
                            {
                                // Each case runs the same query through
                                // CommonFunctions.GetCommandString, and only the SYSMGROPT key
                                // differs, so adding an enum member needs its own case with its
                                // key.
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LNAME1'"));
                                break;
                            }
                        case LookUpFieldType.LocationORSampleDescription:
                            {
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='DNAME1'"));
                                break;
                            }
                        case LookUpFieldType.SampleCollector:
                            {
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='SCNAME1'"));
                                break;
                            }
                        case LookUpFieldType.PurchaceOrderNumber:
                            {
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='PONAME1'"));
                                break;
                            }
                        case LookUpFieldType.ProjectAccountCode:
                            {
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='PJNAME1'"));
                                break;
                            }
                        case LookUpFieldType.LoginBatch:
                            {
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LRFNAME1'"));
                                break;
                            }
                        case LookUpFieldType.BillingAddress:
                            {
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='BANAME1'"));
                                break;
                            }
                        case LookUpFieldType.CasNumber:
                            {
                                // This key does not follow the NAME1 suffix the other cases use,
                                // so keys cannot be derived from a shared pattern.
                                retval = theCon.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='CASNUMB'"));
                                break;
                            }
                        // An enum value with no case, such as an out-of-range int cast to
                        // LookUpFieldType, runs no query and returns inputString.
                        default:
                            {
                                break;
                            }
                    }

                }
                else
                {
                    // Message 12400 comes from I18N with a default text, but it never reaches the
                    // caller because the catch below discards it.
                    throw new Exception(I18N.GetLocalText(12400, "Connection not available"));
                }
            }
            catch
            {

            }
            // DBNull.Value.ToString() yields an empty string, so a NULL column falls back too;
            // e.g. a NULL SYSMGRVAL for 'PONAME1' with input "PO Number" returns "PO Number".
            if (retval == null || string.IsNullOrEmpty(retval.ToString()))
            {
                return inputString;
            }
            else
            {
                return retval.ToString();
            }
        }


        /// <summary>
        /// LookUpField type
        /// </summary>
        public enum LookUpFieldType
        {
            /// <summary>
            /// Location Code
            /// </summary>
            LocationCode,
            /// <summary>
            /// Location Or Sample Description
            /// </summary>
            LocationORSampleDescription,
            /// <summary>
            /// Sample Collector
            /// </summary>
            SampleCollector,
            /// <summary>
            /// PO Number
            /// </summary>
            PurchaceOrderNumber,
            /// <summary>
            /// Project Account Code
            /// </summary>
            ProjectAccountCode,
            /// <summary>
            /// Login Batch
            /// </summary>
            LoginBatch,
            /// <summary>
            /// Billing Address
            /// </summary>
            BillingAddress,
            /// <summary>
            /// CAS Number
            /// </summary>
            CasNumber
        };
    }
}
