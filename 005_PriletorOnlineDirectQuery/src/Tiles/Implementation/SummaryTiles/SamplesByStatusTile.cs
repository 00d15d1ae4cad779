/*
 * Counts samples per current state across all departments, ordered by state. Only samples the user
 * owns are counted, and samples in a retired state are left out unless they were completed after a
 * cutoff. GetSummary turns the optional JSON input into a model, validates it, sets the cutoff and
 * runs the base query on a connection that it opens and closes itself.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Tiles.SummaryTileModels;
using Newtonsoft.Json;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesByStatusTile : BaseTile<SamplesByStateInputModel, SamplesByStateOutputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;
        public SamplesByStatusTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory, ISystemManagerQueries systemManagerQueries) : base(applicationContext, connectionFactory)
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
    (s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE') OR s.COMPLETEDATE > @retainDate)
    AND (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    )
GROUP BY
    s.CURRENT_STATE
ORDER BY
    s.CURRENT_STATE
";

        public override ITileSummary GetSummary(string param)
        {
            SamplesByStateInputModel value;

            // A null input gives a default model, so the tile works without parameters.
            if (param == null)
            {
                value = new SamplesByStateInputModel();
            }
            else
            {
                value = JsonConvert.DeserializeObject<SamplesByStateInputModel>(param);
            }

            try
            {
                // Every property is validated; a failure comes back as a JsonReaderException
                // carrying the validation message.
                Validator.ValidateObject(value, new ValidationContext(value), true);
            }
            catch (ValidationException e)
            {
                throw new JsonReaderException(e.Message);
            }

            // The cutoff is the current UTC time minus the retain window in hours, or 24 hours
            // when the lookup yields null. It has to be set before ExecuteQuery runs the query
            // that reads @retainDate.
            int retainDateOption = _systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())?.SYSMGRLVAL ?? 24;
            value.RetainDate = DateTime.UtcNow.AddHours(-retainDateOption);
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
