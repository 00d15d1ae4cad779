using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;

namespace Priletor.Online.DataAccess.Interceptors
{
    /// <summary>
    /// Makes Oracle commands bind their parameters by name. The Oracle client binds by position
    /// unless told otherwise, while the SQL that Entity Framework and the repositories send names
    /// its parameters (":p__linq__0", ":uiiName"), may name one parameter twice and need not list
    /// them in order. Commands of other providers have no BindByName property and pass unchanged.
    /// </summary>
    public class OracleCommandInterceptor : IDbCommandInterceptor
    {
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            BindByName(command);
        }

        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            BindByName(command);
        }

        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
        }

        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            BindByName(command);
        }

        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
        }

        private static void BindByName(DbCommand command)
        {
            var bindByName = command.GetType().GetProperty("BindByName");
            if (bindByName != null && bindByName.PropertyType == typeof(bool) && bindByName.CanWrite)
            {
                bindByName.SetValue(command, true, null);
            }
        }
    }
}
