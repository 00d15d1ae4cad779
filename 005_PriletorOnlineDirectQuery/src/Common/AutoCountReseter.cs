/*
 * Resets a table's auto-number counter so that numbering starts again from 1. On SQL Server it
 * reseeds the identity with DBCC CHECKIDENT. On any other provider it rewinds a sequence named
 * SEQ_ plus the table name, using a temporary negative increment. ResetCounter and
 * ResetCounterAsync run the same steps; one blocks and the other awaits.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using System.Data;

namespace Priletor.Online.DirectQuery.Common
{
    /// <summary>
    /// This class handle reseting AutoCount value
    /// </summary>
    public static class AutoCountReseter
    {
        public static void ResetCounter(string tableName, DbProvider provider, IDbConnection connection)
        {
            // The connection is opened only if needed and is never closed here, so the caller
            // keeps its lifetime.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            string query;

            if (provider == DbProvider.MsSql)
            {
                // The name sits inside a string literal, so single quotes are doubled: a'b becomes
                // a''b.
                query = $"DBCC CHECKIDENT ('{tableName?.Replace("'", "''")}', RESEED, 0)";

                connection.Execute(query);
                return;
            }

            tableName = tableName.ToUpper();
            // Uppercasing first means the filter keeps letters, and anything other than A-Z,
            // digits, _, $ or # is dropped. For example, "my-table" becomes SEQ_MYTABLE.
            tableName = Regex.Replace(tableName, @"[^A-Z0-9_$#]", string.Empty);

            var sequenceSetIncrementQuery = $"ALTER SEQUENCE SEQ_{tableName} INCREMENT BY {{0}}";
            var sequenceGetNextValueQuery = $"SELECT SEQ_{tableName}.NEXTVAL FROM DUAL";

            // Reading NEXTVAL advances the sequence. With a value of 50, the increment below
            // becomes -49, so the next read returns 1.
            decimal currentValue = connection.QueryFirst(sequenceGetNextValueQuery).NEXTVAL;
            var incValue = -(currentValue - 1);
            connection.Execute(string.Format(sequenceSetIncrementQuery, incValue));
            // The negative increment only takes effect on this read, which moves the sequence down
            // to 1. The value read here is not used.
            currentValue = connection.QueryFirst(sequenceGetNextValueQuery).NEXTVAL;
            // This must come after the read above, otherwise the rewind is never applied; later
            // values then continue 2, 3 and so on.
            connection.Execute(string.Format(sequenceSetIncrementQuery, 1));
        }

        public static async Task ResetCounterAsync(string tableName, DbProvider provider, IDbConnection connection)
        {
            // Same steps as ResetCounter, but only the queries are awaited and the open call stays
            // synchronous.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            if (provider == DbProvider.MsSql)
            {
                var query = $"DBCC CHECKIDENT ('{tableName?.Replace("'", "''")}', RESEED, 0)";

                await connection.ExecuteAsync(query);
                return;
            }

            tableName = tableName.ToUpper();
            tableName = Regex.Replace(tableName, @"[^A-Z0-9_$#]", string.Empty);

            var sequenceSetIncrementQuery = $"ALTER SEQUENCE SEQ_{tableName} INCREMENT BY {{0}}";
            var sequenceGetNextValueQuery = $"SELECT SEQ_{tableName}.NEXTVAL FROM DUAL";

            decimal currentValue = (await connection.QueryFirstAsync(sequenceGetNextValueQuery)).NEXTVAL;
            var incValue = -(currentValue - 1);
            await connection.ExecuteAsync(string.Format(sequenceSetIncrementQuery, incValue));
            currentValue = (await connection.QueryFirstAsync(sequenceGetNextValueQuery)).NEXTVAL;
            await connection.ExecuteAsync(string.Format(sequenceSetIncrementQuery, 1));
        }
    }
}
