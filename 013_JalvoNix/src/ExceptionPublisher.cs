/*
 * Appends a formatted exception report to a text log file. Publish picks the target path, builds
 * one message from the optional name/value pairs and the exception's ToString text, and appends it
 * followed by a dashed separator line. The path lives in an instance field, so a fileName setting
 * given on one call stays in effect for later calls on the same instance that pass no setting.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace JalvoNix
{
    /// <summary>
    /// To publish the exception to the text file
    /// </summary>
    public class ExceptionPublisher : IExceptionPublisher
    {
        /// <summary>
        /// Default target path, used until a call supplies a non-empty fileName setting; once
        /// replaced, it is not restored.
        /// </summary>
        string strLogFile = "c:\\mylog.txt";
       
        #region IExceptionPublisher Implementation

        /// <summary>
        /// Publish the exception to the text file
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="additionalInfo"></param>
        /// <param name="configSettings"></param>
        public void Publish(Exception exception, 
                            NameValueCollection additionalInfo, 
                            NameValueCollection configSettings)
        {
            // Only a present, non-empty fileName overrides the path; a null collection, a missing
            // key or an empty string keeps the current one.
            if(configSettings != null && configSettings["fileName"] != null && configSettings["fileName"].Length > 0)
            {
                strLogFile = configSettings["fileName"];
            }

            StringBuilder exceptionMessageBuilder = new StringBuilder();

            // Add Application Information
            if (additionalInfo != null)
            {
                // The header and each pair begin with a newline, so every entry sits on its own
                // line; for example, a pair App=Billing yields the line "App:Billing".
                exceptionMessageBuilder.AppendFormat( "{0} Exception From:",
                                                                           Environment.NewLine);
                // Enumerating a NameValueCollection yields its keys, and Get joins several values
                // stored under the same key with commas.
                foreach (string key in additionalInfo)
                {
                    exceptionMessageBuilder.AppendFormat("{0}{1}:{2}",
                                                                          Environment.NewLine,
                                                                          key,
                                                                          additionalInfo.Get(key));
                }
            }

            // Add Exception Information
            exceptionMessageBuilder.AppendFormat("{0}{0}Exception Information{0}{1}",
                                                                       Environment.NewLine,
                                                                       exception.ToString());

            // File.AppendText creates the file if it does not exist and appends otherwise; the
            // using block flushes and closes the writer before Publish returns.
            using (StreamWriter sw = File.AppendText(strLogFile))
            {
                sw.WriteLine(exceptionMessageBuilder.ToString());
                // The separator line marks where one report ends and the next begins in the shared
                // file.
                sw.WriteLine("-----------------");
            }
            return;
        }

        #endregion
    }
}
