/*
 * Turns an exception into a user-facing message taken from the settings. It checks connection
 * failures first, then timeouts, then any database error, and otherwise returns the common
 * message. Each check searches the exception and its InnerException chain for an Oracle or SQL
 * Server exception and, for the first two, tests its message text.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data.SqlClient;

namespace Priletor.Online.Data.Service.Utils
{
    /// <summary>
    /// Parser's collection with similar logic.
    /// </summary>
    public static class ErrorParser
    {
        /// <summary>
        /// Gets the error message to show for an exception.
        /// </summary>
        /// <param name="ex">exception to check.</param>
        /// <returns>Null if exception is null, otherwise the matching error message.</returns>
        public static string GetErrorMessage(Exception ex)
        {
            // Null input returns null, not the common message.
            if (ex == null)
            {
                return null;
            }

            // The order matters: a connect or timeout OracleException or SqlException would also
            // pass the generic database checks, so the specific checks must come first.
            if (IsOracleConnectException(ex) || IsSqlServerConnectException(ex))
            {
                return Properties.Settings.Default.ConnectErrorMessage;
            }

            if (IsOracleTimeoutException(ex) || IsSqlServerTimeoutException(ex))
            {
                return Properties.Settings.Default.TimeoutErrorMessage;
            }

            if (IsOracleSqlException(ex) || IsSqlServerSqlException(ex))
            {
                return Properties.Settings.Default.SqlErrorMessage;
            }

            return Properties.Settings.Default.CommonErrorMessage;
        }

        private static bool IsOracleConnectException(Exception ex)
        {
            OracleException exception = ExtractTypedException<OracleException>(ex);

            // Only the first OracleException in the chain is tested, by substring match on its
            // message.
            return exception != null && (exception.Message.Contains("ORA-12154")
                || exception.Message.Contains("ORA-01017"));
        }

        private static bool IsSqlServerConnectException(Exception ex)
        {
            SqlException exception = ExtractTypedException<SqlException>(ex);

            return exception != null && exception.Message.Contains("Login failed");
        }

        private static bool IsOracleTimeoutException(Exception ex)
        {
            OracleException exception = ExtractTypedException<OracleException>(ex);

            return exception != null && (exception.Message.Contains("ORA-01013")
                || exception.Message.Contains("request timed out"));
        }

        private static bool IsSqlServerTimeoutException(Exception ex)
        {
            // A TimeoutException anywhere in the chain counts as a timeout even when there is no
            // SqlException.
            var timeoutException = ExtractTypedException<TimeoutException>(ex);

            var exception = ExtractTypedException<SqlException>(ex);
            return timeoutException != null || (exception != null && exception.Message.Contains("Timeout expired"));
        }

        private static bool IsOracleSqlException(Exception ex)
        {
            // Any OracleException left over after the connect and timeout checks gets the SQL
            // error message.
            return ExtractTypedException<OracleException>(ex) != null;
        }

        private static bool IsSqlServerSqlException(Exception ex)
        {
            return ExtractTypedException<SqlException>(ex) != null;
        }

        /// <summary>
        /// Returns ex itself if it matches, otherwise the nearest matching inner exception, or null
        /// at the end of the chain. For example, Exception wrapping InvalidOperationException
        /// wrapping SqlException returns the SqlException.
        /// </summary>
        private static TException ExtractTypedException<TException>(Exception ex) where TException: Exception
        {
            var currentException = ex;
            var result = currentException as TException;
            while (result == null && currentException != null)
            {
                currentException = currentException.InnerException;
                result = currentException as TException;
            }

            return result;
        }
    }
}
