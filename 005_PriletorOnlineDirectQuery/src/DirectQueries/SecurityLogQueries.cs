using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Rows of SECURITYLOG, the log of sessions started and ended; HSECLOG is the row's key. A
    /// null connection info means the connection of the current application context.
    /// </summary>
    public class SecurityLogQueries : ISecurityLogQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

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
        /// Adds the entry as a new row and returns its HSECLOG.
        /// </summary>
        public async Task<long> SaveSecurityLog(SecurityLogModel model, ConnectionInfo connectionInfo = null)
        {
            connectionInfo = connectionInfo ?? _applicationContext.ConnectionInfo;
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters(new
                {
                    eventType = model.EventType,
                    eventDate = model.EventDate,
                    machineId = model.MachineId,
                    programId = model.ProgramId,
                    userId = model.UserId,
                    detailFirst = model.DetailFirst,
                    detailSecondary = model.DetailSecondary,
                    activeSessions = model.ActiveSessions
                });

                if (connectionInfo.IsOracle)
                {
                    parameters.Add("hSec", dbType: System.Data.DbType.Int64, direction: System.Data.ParameterDirection.Output);
                    await connection.ExecuteAsync(OracleInsert, parameters);
                    return parameters.Get<long>("hSec");
                }

                return await connection.QuerySingleAsync<long>(MsSqlInsert, parameters);
            }
        }

        public async Task<SecurityLogModel> GetByHsec(long hSec, ConnectionInfo connectionInfo = null)
        {
            connectionInfo = connectionInfo ?? _applicationContext.ConnectionInfo;
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();
                var rows = await connection.QueryAsync<SecurityLogModel>(
                    connectionInfo.IsOracle ? SelectByHsec.Replace("@", ":") : SelectByHsec, new { hSec });
                return rows.FirstOrDefault();
            }
        }

        private const string SelectByHsec = @"
SELECT HSECLOG AS Hsec, EVENT_TYPE AS EventType, EVENT_DATE AS EventDate, MACHINE_ID AS MachineId,
    PROGRAM_ID AS ProgramId, USERID AS UserId, DETAIL1 AS DetailFirst, DETAIL2 AS DetailSecondary,
    ACTIVESESSIONS AS ActiveSessions
FROM SECURITYLOG
WHERE HSECLOG = @hSec";

        private const string MsSqlInsert = @"
INSERT INTO SECURITYLOG (EVENT_TYPE, EVENT_DATE, MACHINE_ID, PROGRAM_ID, USERID, DETAIL1, DETAIL2, ACTIVESESSIONS)
OUTPUT INSERTED.HSECLOG
VALUES (@eventType, @eventDate, @machineId, @programId, @userId, @detailFirst, @detailSecondary, @activeSessions)";

        private const string OracleInsert = @"
INSERT INTO SECURITYLOG (EVENT_TYPE, EVENT_DATE, MACHINE_ID, PROGRAM_ID, USERID, DETAIL1, DETAIL2, ACTIVESESSIONS)
VALUES (:eventType, :eventDate, :machineId, :programId, :userId, :detailFirst, :detailSecondary, :activeSessions)
RETURNING HSECLOG INTO :hSec";
    }
}
