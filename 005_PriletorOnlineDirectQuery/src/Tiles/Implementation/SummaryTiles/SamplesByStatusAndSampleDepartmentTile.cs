/*
 * Counts samples per current state, ordered by state, for the department stored on the sample
 * itself. Only samples the user owns are counted, and retired-state samples are left out unless
 * they were completed after a cutoff. GetSummary parses and validates the JSON input, sets that
 * cutoff from the retain window, opens a connection and calls ExecuteQuery. ExecuteQuery picks the
 * department clause and stores it in a field that the Sql getter splices into the query text, so
 * it has to run before the base query reads Sql.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Tiles.SummaryTileModels;
using Newtonsoft.Json;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesByStatusAndSampleDepartmentTile : BaseTile<SamplesByStateAndSampleDepartmentInputModel, SamplesByStateAndSampleDepartmentOutputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;
        /// <summary>
        /// Holds the department clause that Sql splices in; each ExecuteQuery overwrites it, and
        /// between calls on the same instance it keeps its last value.
        /// </summary>
        private string departmentFilter = "";
        public SamplesByStatusAndSampleDepartmentTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory, ISystemManagerQueries systemManagerQueries) : base(applicationContext, connectionFactory)
        {
            _systemManagerQueries = systemManagerQueries;
        }

        protected override string Sql =>
            $@"
SELECT
    s.CURRENT_STATE AS CurrentState,
    COUNT(*) as CountResult
FROM
    SAMPLE s
WHERE
  (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
  )
  {this.departmentFilter}
  AND (s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE') OR s.COMPLETEDATE > @retainDate)
GROUP BY
    s.CURRENT_STATE
ORDER BY
    s.CURRENT_STATE
";

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesByStateAndSampleDepartmentInputModel param)
        {
            // There are three cases. A given department matches case-insensitively, ignoring
            // trailing spaces. No department with SkipDepartmentFilter set drops the filter and
            // counts every department. No department otherwise, including a null input, keeps only
            // samples whose department is null or empty.
            if (param == null || String.IsNullOrWhiteSpace(param.Department))
            {
                if (param != null && param.SkipDepartmentFilter)
                {
                    this.departmentFilter = "";
                }
                else
                {
                    this.departmentFilter = "AND NULLIF(s.DEPARTMENT,'') IS NULL";
                }
            }
            else
            {
                this.departmentFilter = "AND UPPER(RTRIM(s.DEPARTMENT)) = UPPER(RTRIM(@Department))";
            }

            return base.ExecuteQuery(connection, param);
        }

        /// <summary>
        /// A null string yields a default model, so the tile can be asked for without parameters;
        /// any other string is deserialized as JSON.
        /// </summary>
        public override ITileSummary GetSummary(string param)
        {
            SamplesByStateAndSampleDepartmentInputModel value;

            if (param == null)
            {
                value = new SamplesByStateAndSampleDepartmentInputModel();
            }
            else
            {
                value = JsonConvert.DeserializeObject<SamplesByStateAndSampleDepartmentInputModel>(param);
            }

            try
            {
                // All properties are validated, and a failure is rethrown as a JsonReaderException
                // that carries the validation message, so bad values surface the same way as
                // malformed JSON.
                Validator.ValidateObject(value, new ValidationContext(value), true);
            }
            catch (ValidationException e)
            {
                throw new JsonReaderException(e.Message);
            }

            // The cutoff is the current UTC time minus the retain window in hours, or 24 hours
            // when the lookup yields null. It has to be set here because ExecuteQuery in this
            // class does not set it.
            int retainDateOption = _systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())?.SYSMGRLVAL ?? 24;
            value.RetainDate = DateTime.UtcNow.AddHours(-retainDateOption);
            // The connection is opened and closed around the single query; the using block
            // disposes it even if the query throws.
            using (var connection = ConnectionFactory.GetConnection(ApplicationContext.ConnectionInfo))
            {
                connection.Open();
                var result = ExecuteQuery(connection, value);
                connection.Close();

                return new TileSummary
                {
                    Result = result
                };
            }
        }
    }
}
