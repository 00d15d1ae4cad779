/*
 * Computes checksums over audit-trail entries, narrative results and numeric results by turning
 * each model into a table of field name, type tag and value and handing it to LWChecksumGenerator
 * under a table name ("AUDITTRAIL", "NTRLTS" or "RESULT"). Every generating path first copies the
 * connection's checksum version into the static LogonInfo.CurrentChecksumVersionNumber and passes
 * the same version to the generator. Result checksums can merge incoming changes with stored
 * values before hashing. UpdateChecksums reloads stored result rows in batches, recomputes their
 * checksums and writes them back in one bulk statement.
 */
namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Converters;
    using Dapper;
    using DirectQuery.DirectQueries.Abstract;
    using DirectQueryLib.Utils;
    using Priletor.Online.Common.Resources;
    using Priletor.Online.Common.Utils;
    using Abstract;
    using Online.Enums;
    using LWPlatform;
    using Online.Models;
    using Online.Models.ResultModels;

    public class ChecksumGenerator : IChecksumGenerator
    {
        /// <summary>
        /// The connection info on the application context supplies the checksum version, the
        /// time-zone offset in minutes and whether the database is Oracle.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IResultQueries _resultQueries;
        private readonly IQueryExecutor _queryExecutor;

        public ChecksumGenerator(IApplicationContext applicationContext,
            IResultQueries resultQueries,
            IQueryExecutor queryExecutor)
        {
            _applicationContext = applicationContext;
            _resultQueries = resultQueries;
            _queryExecutor = queryExecutor;
        }

        /// <summary>
        /// Only the value rows matching PropertyDataType are filled; an unlisted type such as
        /// "BOOL" leaves every old/new value row null, so only the descriptive fields feed the
        /// checksum.
        /// </summary>
        public string GenerateChecksum(AuditTrailRawModel model)
        {
            // Each row is {name, type tag, value}; the switch below writes into column 2 by row
            // index (4/5 text, 6/7 number, 8/9 date, 13/14 long text), so reordering rows breaks
            // those indexes.
            var oldvalueData = new object[,] {{"OBJECTTYPE", "STRING", model.ObjectType},
                {"OBJECTID", "STRING", model.ObjectId}, {"PROPERTYNAME", "STRING", model.ChangedItem},
                {"PROPERTYDATATYPE", "STRING", model.PropertyDataType}, {"OLDVALUETEXT", "STRING", null},
                {"NEWVALUETEXT", "STRING", null}, {"OLDVALUENUMBER", "NUMBER", null},
                {"NEWVALUENUMBER", "NUMBER", null}, {"OLDVALUEDATE", "DATETIME", null},
                {"NEWVALUEDATE", "DATETIME", null}, {"REASON", "STRING", model.Reason},
                {"ADDITIONALINFORMATION", "STRING", model.AdditionalInformation},
                {"AUDITTYPE", "STRING", model.AuditType},
                {"OLDLONGTEXT", "STRING", null}, {"NEWLONGTEXT", "STRING", null}};

            switch (model.PropertyDataType)
            {
                case "CHAR":
                case "STRING":
                    oldvalueData[4, 2] = model.OldValueText;
                    oldvalueData[5, 2] = model.NewValueText;
                    break;
                case "NUMBER":
                case "INT":
                case "INT16":
                case "INT32":
                case "INT64":
                case "FLOAT":
                case "DOUBLE":
                case "DECIMAL":
                    oldvalueData[6, 2] = model.OldValueNumber.HasValue ? model.OldValueNumber.Value.ToString() : null;
                    oldvalueData[7, 2] = model.NewValueNumber.HasValue ? model.NewValueNumber.Value.ToString() : null;
                    break;
                case "DATETIME":
                case "DATE":
                    // Dates are shifted by the connection's time-zone offset before formatting,
                    // e.g. an offset of 120 turns 10:00 into 12:00.
                    oldvalueData[8, 2] = model.OldValueDate.HasValue
                        ? model.OldValueDate.Value.AddMinutes(_applicationContext.ConnectionInfo.TimeZoneInMinutes)
                            .ToString()
                        : null;
                    oldvalueData[9, 2] = model.NewValueDate.HasValue
                        ? model.NewValueDate.Value.AddMinutes(_applicationContext.ConnectionInfo.TimeZoneInMinutes)
                            .ToString()
                        : null;
                    break;
                case "TEXT":
                    oldvalueData[13, 2] = model.OldLongText;
                    oldvalueData[14, 2] = model.NewLongText;
                    break;
            }
            // The static version is set just before generation and again in each overload, so
            // every call uses the current connection's version.
            LogonInfo.CurrentChecksumVersionNumber = _applicationContext.ConnectionInfo.ChecksumVersion;
            return LWChecksumGenerator.GenerateChecksum(oldvalueData, "AUDITTRAIL", _applicationContext.ConnectionInfo.ChecksumVersion);
        }

        public string GenerateChecksum(NarrativeResultModel model)
        {
            // Sample id and analysis code are upper-cased with the invariant culture, so "abc" and
            // "ABC" give the same row value.
            var oldvalueData = new object[,]
            {
                {"SAMPNO", "STRING", model.SampleId.ToUpper(CultureInfo.InvariantCulture)},
                {"ACODE", "STRING", model.AnalysisCode.ToUpper(CultureInfo.InvariantCulture)},
                {"NTRESULT", "STRING", model.NarativeResult}
            };
            LogonInfo.CurrentChecksumVersionNumber = _applicationContext.ConnectionInfo.ChecksumVersion;
            return LWChecksumGenerator.GenerateChecksum(oldvalueData, "NTRLTS", _applicationContext.ConnectionInfo.ChecksumVersion);
        }

        public async Task<string> GenerateChecksumAsync(ResultUpdateOrInsertModel model)
        {
            // Loads the stored checksum data for the MEAN_AVG part of the result identified by
            // sample, analysis code, analyte and replicate; the result may be null.
            var oldData = await _resultQueries.GetResultChecksumData(model.SampleId, model.AnalysisCode, model.Analyte, model.ReplicateNumber, ResultValueParts.MEAN_AVG);
            return GenerateChecksum(model, oldData);
        }

        /// <summary>
        /// Each field takes the incoming value when it is set and otherwise the stored one; PQL,
        /// Qualify and SecondaryResult always come from the stored data. With no stored data, the
        /// modified date falls back to DateTime.MinValue and the violation type to NoViolation.
        /// </summary>
        public string GenerateChecksum(ResultUpdateOrInsertModel model, ResultChecksumModel oldData)
        {
            var resultData = new ResultChecksumModel()
            {
                AnalysisCode = model.AnalysisCode,
                Analyte = model.Analyte,
                SampleId = model.SampleId,
                MDL = model.MDL != null ? model.MDL.Value : oldData?.MDL,
                Result = model.Result != null ? model.Result.Value : oldData?.Result,
                PQL = oldData?.PQL,
                Qualify = oldData?.Qualify,
                ResultModifiedDate = model.ResultModifiedDate != null ? model.ResultModifiedDate.Value : oldData != null ? oldData.ResultModifiedDate : DateTime.MinValue,
                ResultModifiedUser = model.ResultModifiedUser != null ? model.ResultModifiedUser.Value : oldData?.ResultModifiedUser,
                SecondaryResult = oldData?.SecondaryResult,
                ViolationType = model.ViolationType != null ? model.ViolationType.Value : oldData != null && oldData.ViolationType.HasValue ? oldData.ViolationType : ResultViolationType.NoViolation,
                ViolationValue = model.ViolationValue != null ? model.ViolationValue.Value : oldData?.ViolationValue
            };

            return GenerateChecksum(resultData);
        }

        /// <summary>
        /// Sample id, analysis code and modifying user are upper-cased with null-conditional calls,
        /// so a null there stays null rather than throwing.
        /// </summary>
        public string GenerateChecksum(ResultChecksumModel model)
        {
            try
            {
                var resultData = new object[,]
                {
                    {"SAMPNO", "STRING", model.SampleId?.ToUpper(CultureInfo.InvariantCulture)},
                    {"ACODE", "STRING", model.AnalysisCode?.ToUpper(CultureInfo.InvariantCulture)},
                    {"ANALYTE", "STRING", model.Analyte},
                    {"RESULT", "STRING", model.Result},
                    {"RESULT2", "STRING", model.SecondaryResult},
                    {"QUALIFY", "STRING", model.Qualify},
                    {"MDL", "STRING", model.MDL},
                    {"VIOLTYPE", "NUMBER", (int) model.ViolationType.GetValueOrDefault()},
                    {"VIOLVALUE", "STRING", model.ViolationValue},
                    {
                        "RMODDATE", "DATETIME",
                        model.ResultModifiedDate.AddMinutes(_applicationContext.ConnectionInfo.TimeZoneInMinutes)
                            .ToString("MMM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                    },
                    {"RMODUSER", "STRING", model.ResultModifiedUser?.ToUpper(CultureInfo.InvariantCulture)},
                    {"PQL", "STRING", model.PQL}
                };
                LogonInfo.CurrentChecksumVersionNumber = _applicationContext.ConnectionInfo.ChecksumVersion;
                return (LWChecksumGenerator.GenerateChecksum(resultData, "RESULT", _applicationContext.ConnectionInfo.ChecksumVersion));
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException anywhere in building or generating makes the method
                // return null instead of a checksum.
                return null;
            }
        }

        public async Task UpdateChecksums(IEnumerable<ResultKeyModel> results)
        {
            // An empty sequence does nothing and issues no queries.
            if (results.Any())
            {
                // All update scripts share this bulk object's DynamicParameters, so parameters
                // from every row are sent together with the combined SQL.
                var qBulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
                var dynamicParameters = qBulk.DynamicParameters;
                var resultsOrigins = new List<ResultOriginModel>();
                // Keys are fetched in chunks of 100, e.g. 250 results give three origin queries of
                // 100, 100 and 50 keys.
                foreach (var resultsChunk in results.ToList().SplitList(100))
                {
                    var origins = resultsOrigins;
                    // Keys are regrouped as new ResultKeyModel instances holding only sample,
                    // analysis code and analyte before being sent to the origin query.
                    origins.AddRange(await _resultQueries.GetResultsOriginsAsync(resultsChunk.GroupBy(x => new ResultKeyModel
                    {
                        SampleId = x.SampleId,
                        AnalysisCode = x.AnalysisCode,
                        Analyte = x.Analyte
                    }).Select(x => x.Key)));
                }

                foreach (var resultOriginModel in resultsOrigins)
                {
                    // Each stored origin row is converted to a checksum model, hashed through
                    // GenerateChecksum(ResultChecksumModel) and turned into an update script
                    // carrying the new checksum and the current checksum version.
                    var checksumModel = resultOriginModel.ToChecksumModel();
                    var checksum = GenerateChecksum(checksumModel);
                    qBulk.Add(_resultQueries.GenerateUpdateChecksumScript(dynamicParameters, resultOriginModel.ToUpdateChecksumModel(checksum, _applicationContext.ConnectionInfo.ChecksumVersion)));
                }
                // The bulk statement runs only when at least one script was added, for example not
                // when the origin queries returned no rows.
                if (qBulk.Any())
                {
                    await _queryExecutor.ExecuteAsync(qBulk.ToString(), dynamicParameters);
                }
            }
        }

    }
}
