using System;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;

namespace JalvoNix
{
    /// <summary>
    /// Logs an exception raised in the web desktop through the shared ExceptionManager.
    /// Construction itself does the logging.
    /// </summary>
    public sealed class WebExceptionHandler
    {
        public WebExceptionHandler(Exception ex, Database theConn,
            string appName,
            string detail1, string detail2, 
            LWPlatform.WebAuthentication theWebAuthentication)
        {
            //log that we are being called from webdesktop
            ExceptionManager.IsWebApplication = true;

            //Now populate the exception manager fields for logging to the config table
            ExceptionManager.ApplicationName = appName;
            // These are static fields, so each call overwrites the context for every later publish
            // in the process, whether it comes from web or desktop.
            ExceptionManager.TheConnection = theConn;

            //user id & workstation id being injected from web
            ExceptionManager.UserID = theWebAuthentication.UserID;
            ExceptionManager.UserInitials = theWebAuthentication.UserInitials;
            ExceptionManager.WorkStationID = theWebAuthentication.WorkStationID;
            ExceptionManager.DatabaseType = theWebAuthentication.DatabaseType;

            //Now bundle some datset names exception

            if (!ex.Data.Contains("LASTSQL"))
            {
                // Values already on the exception win, so an inner layer's recorded SQL is not
                // replaced by the caller's detail1.
                ex.Data.Add("LASTSQL", detail1);
            }
            if (!ex.Data.Contains("DETAIL2"))
            {
                ex.Data.Add("DETAIL2", detail2);
            }

            // Publish runs last, so the connection and user fields above are set by the time it
            // logs.
            ExceptionManager.Publish(ex);

        }
    }
}
