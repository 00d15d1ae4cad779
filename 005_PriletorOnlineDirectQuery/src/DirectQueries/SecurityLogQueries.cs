/*
 * Saves and reads security log rows in SECURITYLOG on either SQL Server or Oracle, opening a
 * connection from the factory for each call and disposing it before returning. When the connection
 * is Oracle, statements are passed through ConvertToOracle. SaveSecurityLog chooses an update or
 * an insert from the model's key and returns the row key in both cases, so that key can be passed
 * straight to GetByHsec.
 */
using System.Data;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Reads and writes SECURITYLOG rows, keyed by HSECLOG. Without a connection argument the
    /// current context's connection is used.
    /// </summary>
    public class SecurityLogQueries : ISecurityLogQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// This constructor leaves the application context null, so every call on an instance built
        /// this way must pass a connection info, because the fallback reads that field.
        /// </summary>
        public SecurityLogQueries(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public SecurityLogQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// An entry without a key (Hsec 0) is inserted and gets the key the database assigns; an
        /// entry with a key overwrites that row and keeps its key.
        /// </summary>
        public async Task<long> SaveSecurityLog(SecurityLogModel model, ConnectionInfo connectionInfo = null)
        {
            connectionInfo = connectionInfo ?? _applicationContext.ConnectionInfo;
            var isOracle = connectionInfo.IsOracle;
            // Both statements use these eight column values; the key parameter is added only on
            // the update path, and the output parameter only on the Oracle insert.
            var parameters = new DynamicParameters(new
            {
                model.EventType,
                model.EventDate,
                model.MachineId,
                model.ProgramId,
                model.UserId,
                model.DetailFirst,
                model.DetailSecondary,
                model.ActiveSessions
            });

            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                // Example: Hsec 42 runs the UPDATE and returns 42. The affected-row count is not
                // read, so a key with no matching row changes nothing and is still returned.
                if (model.Hsec != 0)
                {
                    parameters.Add("Hsec", model.Hsec);
                    var update = @"UPDATE SECURITYLOG SET EVENT_TYPE = @EventType, EVENT_DATE = @EventDate, MACHINE_ID = @MachineId, PROGRAM_ID = @ProgramId,
USERID = @UserId, DETAIL1 = @DetailFirst, DETAIL2 = @DetailSecondary, ACTIVESESSIONS = @ActiveSessions WHERE HSECLOG = @Hsec";
                    await connection.ExecuteAsync(isOracle ? update.ConvertToOracle() : update, parameters);
                    return model.Hsec;
                }

                // {0} sits before VALUES and {1} after it, so each dialect can add its own clause
                // for handing back the generated HSECLOG.
                var insert = @"INSERT INTO SECURITYLOG (EVENT_TYPE, EVENT_DATE, MACHINE_ID, PROGRAM_ID, USERID, DETAIL1, DETAIL2, ACTIVESESSIONS)
{0}VALUES (@EventType, @EventDate, @MachineId, @ProgramId, @UserId, @DetailFirst, @DetailSecondary, @ActiveSessions){1}";

                if (!isOracle)
                {
                    // On SQL Server the OUTPUT clause makes the INSERT yield the new key as a
                    // one-row result, which ExecuteScalarAsync reads as a long.
                    return await connection.ExecuteScalarAsync<long>(string.Format(insert, "OUTPUT INSERTED.HSECLOG ", string.Empty), parameters);
                }

                // Oracle hands the key back through RETURNING ... INTO, so an Int64 output
                // parameter is registered first and read once the statement has run.
                parameters.Add("NewHsec", dbType: DbType.Int64, direction: ParameterDirection.Output);
                await connection.ExecuteAsync(string.Format(insert, string.Empty, " RETURNING HSECLOG INTO @NewHsec").ConvertToOracle(), parameters);
                return parameters.Get<long>("NewHsec");
            }
        }

        public async Task<SecurityLogModel> GetByHsec(long hSec, ConnectionInfo connectionInfo = null)
        {
            connectionInfo = connectionInfo ?? _applicationContext.ConnectionInfo;
            var query = @"SELECT HSECLOG AS Hsec, EVENT_TYPE AS EventType, EVENT_DATE AS EventDate, MACHINE_ID AS MachineId, PROGRAM_ID AS ProgramId,
USERID AS UserId, DETAIL1 AS DetailFirst, DETAIL2 AS DetailSecondary, ACTIVESESSIONS AS ActiveSessions FROM SECURITYLOG WHERE HSECLOG = @hSec";

            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                // QuerySingleOrDefaultAsync gives null when no row has the key and throws if more
                // than one does; the column aliases match the model's property names.
                return await connection.QuerySingleOrDefaultAsync<SecurityLogModel>(connectionInfo.IsOracle ? query.ConvertToOracle() : query, new { hSec });
            }
        }
    }
}
