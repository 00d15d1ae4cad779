/*
 * Builds SQL text for dynamic specification results and runs lookup queries over analysis, group,
 * location and form tables through Dapper. Each query method opens its own connection from
 * _connectionFactory with the application context's connection info and disposes it in a using
 * block. Queries are either fixed SQL with Dapper parameters, where Oracle gets ':' markers in
 * place of '@', or are assembled with QBuilder, which writes its parameter values into the
 * DynamicParameters it was given. Several methods reshape rows after reading them: into grouped
 * models, into JObjects with renamed keys, or into normalized case-insensitive dictionaries.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SettingModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Models.AnalysisModels;
using Newtonsoft.Json.Linq;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public partial class AnalysisQueries : IAnalysisQueries
    {
        // ReSharper disable once InconsistentNaming
        public string SqlSampleDynamicSpecificationResult(IEnumerable<SpecMasterModel> specifications, bool takeAcode = true)
        {
            // The three lists receive one fragment per specification in the same order; they are
            // joined later and substituted into the three placeholders of the template.
            var nullIf = new List<string>();
            var distinct = new List<string>();
            var select = new List<string>();

            foreach (var spec in specifications)
            {
                // Turns an empty-string column value into NULL while keeping the spec's field name
                // as the column alias.
                var nullIfAlias = $"NULLIF({spec.FieldName}, '') AS {spec.FieldName}";
                nullIf.Add(nullIfAlias);

                // Aggregates each spec column with MAX, which skips NULLs, so the single non-NULL
                // value produced for that spec survives the grouping.
                var distinctAlias = $"MAX(RS.{spec.FieldName}) AS {spec.FieldName}";
                distinct.Add(distinctAlias);

                // ISCONTAINED specs read the text value, and every other spec type reads
                // NUMVALUE1.
                var specType = spec.SpecType == "ISCONTAINED" ? "TEXTVALUE" : "NUMVALUE1";
                // A column is filled only on rows whose SPECNAME equals the upper-cased, escaped
                // spec name, and every other row yields NULL. FIRST_VALUE ordered by OBJECTTYPE
                // DESC takes the value from the row with the highest OBJECTTYPE within each
                // analyte, analysis code and spec name. For example, spec name "pH" with field F1
                // gives CASE WHEN RS.SPECNAME = 'PH' THEN ... END AS F1.
                var selectAlias = $"CASE WHEN RS.SPECNAME = '{QueryUtils.EscapeSymbolsForVarchar(spec.SpecName.ToUpper())}' THEN " +
                                            $"FIRST_VALUE(RS.{specType}) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS {spec.FieldName}";
                select.Add(selectAlias);
            }

            // With no specifications, each joined string is empty and the placeholders are
            // replaced by nothing.
            var joinNullIfAliases = string.Join(",", nullIf);
            var joinDistinctAliases = string.Join(",", distinct);
            var joinSpecAliases = string.Join(",", select);

            // Replace is ordinal and case-sensitive, so the analysis code column is removed only
            // where the template contains exactly "ANALYSISCODE as AnalysisCode,".
            var query = takeAcode ? sqlSampleDynamicSpecification : sqlSampleDynamicSpecification.Replace("ANALYSISCODE as AnalysisCode,", "");

            // Placeholders are replaced as plain text, not as parameters, and every occurrence of
            // each one is replaced.
            var resultSql = query.Replace("@nullIf", joinNullIfAliases);
            resultSql = resultSql.Replace("@distinct", joinDistinctAliases);
            resultSql = resultSql.Replace("@select", joinSpecAliases);
            return resultSql;
        }

        /// <summary>
        /// Get all matrices from the database
        /// </summary>
        /// <returns>List matrices</returns>
        public async Task<IEnumerable<string>> GetMatricesList()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<string>("SELECT DISTINCT(MATRIX) FROM ANL_MATRIX");
            }
        }

        /// <summary>
        /// Get analyses list with children
        /// </summary>
        /// <returns>Analyses list</returns>
        public async Task<IEnumerable<AnalysesGroupModel>> GetAvailableGroupAnalysesList()
        {
            var analyses = new List<IGrouping<string, string>>();
            var result = new List<AnalysesGroupModel>();
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // In SGTESTS, ACODE is the group code and SGACODE is a member code. The inner join
                // keeps only members that also exist in ANL_LIST.
                const string analysesSql = @"select s.ACODE, s.SGACODE FROM SGTESTS s Inner join ANL_LIST a ON s.SGACODE = a.ACODE";

                var analysesContainer = await connection.QueryAsync<(string, string)>(analysesSql);

                // Groups member codes under their group code and keeps them in row order. For
                // example, rows (G1,A), (G1,B), (G2,C) become G1:[A,B] and G2:[C].
                analyses = analysesContainer.GroupBy(x => x.Item1, x => x.Item2)
                                            .ToList();
            }

            // The models are built after the connection has been disposed, from the grouped list
            // that is already materialized.
            foreach (var analyse in analyses)
            {
                result.Add(new AnalysesGroupModel
                {
                    ACode = analyse.Key,
                    Group = analyse.ToList()
                });
            }
            return result;
        }

        public async Task<IEnumerable<JObject>> GetAvailableGroupAnalysesList(string groupAnalysisCode)
        {
            // Precondition: the code must resolve to the Groups analysis type; any other code
            // throws before any SQL is built.
            if (groupAnalysisCode.ToAnalysisType() != AnalysisType.Groups)
            {
                throw new ArgumentException("Only group analyses allowed for this query.");
            }

            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, IsOracle);
            var sgTestsSource = query.AddSource("SGTESTS", "s");
            var analysisListSource = query.AddSource(QJoin.Inner, "ANL_LIST", "a", "s.SGACODE = a.ACODE");
            query.GetFilter().AddEqual(sgTestsSource.GetField("ACODE"), groupAnalysisCode);
            // The select column order follows the key order of the field map.
            var fields = _analysisFieldsMap.Keys.ToList();

            foreach (var field in fields)
            {
                // Invoicable and Reportable are selected inverted: a stored 0 gives 1, and any
                // other value gives 0. A NULL also gives 0, because NULL = 0 is not true in SQL.
                if (field == AnalysesFields.Invoicable)
                {
                    query.AddSelect("(CASE WHEN " + _analysisFieldsMap[field] + " = 0 THEN 1 ELSE 0 END) AS " + AnalysesFields.Invoicable.GetTitle());
                }
                else if (field == AnalysesFields.Reportable)
                {
                    query.AddSelect("(CASE WHEN " + _analysisFieldsMap[field] + " = 0 THEN 1 ELSE 0 END) AS " + AnalysesFields.Reportable.GetTitle());
                }
                else
                {
                    // Every other mapped field is read from ANL_LIST and aliased to its title, so
                    // the JSON keys match the field titles.
                    analysisListSource.GetField(_analysisFieldsMap[field], field.GetTitle())
                        .Select();
                }
            }

            // Awaited before query.ToString() is called, so anything this call adds to the builder
            // becomes part of the SQL text.
            await AddAvailableAnalysesCodesClause(query, parameters);

            // SGANUM is both selected and used as the sort key, so members come back in that
            // column's order.
            sgTestsSource.GetField("SGANUM").Select().Sort();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var result = (await connection.QueryAsync(query.ToString(), parameters)).Select(x => (JObject)JToken.FromObject(x)).ToList();
                // Oracle upper-cases unquoted aliases. Where only the upper-case key exists, it is
                // renamed back to the title spelling so both databases yield the same JSON keys; a
                // key already in title spelling is left untouched.
                if (IsOracle)
                {
                    foreach (var jProperty in result)
                    {
                        foreach (var dictionaryKey in fields.Select(x => x.GetTitle()))
                        {
                            if (!jProperty.ContainsKey(dictionaryKey) && jProperty.ContainsKey(dictionaryKey.ToUpperInvariant()))
                            {
                                jProperty.Add(dictionaryKey, jProperty[dictionaryKey.ToUpperInvariant()]);
                                jProperty.Remove(dictionaryKey.ToUpperInvariant());
                            }
                        }
                    }
                }
                foreach (var jProperty in result)
                {
                    // analysisType is derived from each row's analysis code value and added before
                    // the flag conversion; the lookup needs the Acode web-name key to be present
                    // in the row.
                    jProperty.Add("analysisType", jProperty[AnalysisMapping.Map[AnalysisField.Acode].WebName].ToString().ToAnalysisType().GetTitle());
                    foreach (var field in new[] { AnalysesFields.Invoicable, AnalysesFields.Reportable })
                    {
                        //hardcode
                        if (jProperty.ContainsKey(field.GetTitle()))
                        {
                            // Turns the 0/1 flags into JSON booleans: "0" becomes false and
                            // anything else becomes true.
                            jProperty[field.GetTitle()] = jProperty[field.GetTitle()].ToString() != "0";
                        }
                    }
                }
                return result;
            }
        }

        public async Task<IEnumerable<AnalysisByLocationSortingModel>> GetAnalysesCodesForLocation(string locationCode)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // The '@' to ':' swap replaces every '@' in the text, which is safe here only
                // because the marker is the only one.
                var sql = "SELECT ACODE, LTESTNUM FROM LOCTESTS WHERE LOCCODE = @locationCode ORDER BY LTESTNUM";
                if (IsOracle)
                {
                    sql = sql.Replace("@", ":");
                }
                return await connection.QueryAsync<AnalysisByLocationSortingModel>(sql, new { locationCode });
            }
        }

        public async Task<IEnumerable<AnalysisLocationModel>> GetAnalysisLocations()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // No filter is applied, so every location and analysis code pair in LOCTESTS is
                // returned.
                var sql = $"SELECT LOCCODE AS LocationCode, ACODE AS AnalysisCode FROM LOCTESTS";
                return await connection.QueryAsync<AnalysisLocationModel>(sql);
            }
        }

        public async Task<IEnumerable<AnalysisDueDateOptionModel>> GetAnalysesDueDateOption(IEnumerable<string> aCodes)
        {
            // A null or empty list returns an empty array without opening a connection.
            if (aCodes == null || !aCodes.Any())
            {
                return new AnalysisDueDateOptionModel[0];
            }

            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, _applicationContext.ConnectionInfo.IsOracle);
            var alSource = query.AddSource("ANL_LIST", "al");
            var alAcodesField = alSource.GetField("ACODE").Select();
            alSource.GetField("CHOLDMINS").Select();
            alSource.GetField("RHOLDMINS").Select();

            // Restricts the result to the given codes; the values are bound through the parameters
            // that were passed to the builder.
            query.GetFilter().AddIn(alAcodesField, aCodes);
            var sql = query.ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AnalysisDueDateOptionModel>(sql, parameters);
            }
        }
        public async Task<IDictionary<string, string>> GetSpecialInformationFormNames(IEnumerable<string> analysisCodes)
        {
            // A null or empty list returns an empty dictionary without querying.
            if (analysisCodes == null || !analysisCodes.Any())
            {
                return new Dictionary<string, string>();
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Dapper expands IN @analysisCodes into one parameter per list element.
                var sql = $"SELECT ACODE AS AnalysisCode, SIFORM AS SIForm FROM ANL_LIST WHERE ACODE IN @analysisCodes";
                if (IsOracle)
                {
                    sql = sql.Replace("@", ":");
                }
                // Keys are ACODE values; if two rows share a code, ToDictionary throws.
                return (await connection.QueryAsync<(string, string)>(sql, new { analysisCodes })).ToDictionary(x => x.Item1, x => x.Item2);
            }
        }

        public async Task<IEnumerable<IDictionary<string, object>>> GetAnalysesValuesForSpecifiedFields(
            string sampleId,
            IEnumerable<AnalysisField> fields,
            bool checkOwnerships = false)
        {
            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, IsOracle);
            var source = query.AddSource("ANALYSIS", "a");
            foreach (var field in fields)
            {
                // Each requested field is selected by its mapped column and query alias from
                // ANALYSIS.
                source.GetField(AnalysisMapping.Map[field].ColumnName, AnalysisMapping.Map[field].QueryAlias).Select();
            }
            query.GetFilter().AddEqual(source.GetField("SAMPNO"), sampleId);

            if (checkOwnerships)
            {
                // The ownership expression refers to @UserId, so the parameter is added together
                // with it.
                query.GetFilter().AddExpression(OwnershipsQGen.GetAnlOwnSql("a", "@UserId"));
                parameters.Add("@UserId", _applicationContext.UserId);
            }

            var sql = query.ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var result = await connection.QueryAsync(sql, parameters);
                connection.Close();
                // Values are normalized using the connection's time zone offset in minutes. The
                // keys are then copied into case-insensitive dictionaries, so callers can find a
                // column whatever its casing, including Oracle's upper-case names.
                return result.Select(x => ((IDictionary<string, object>)x).Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes))
                    ?.Select(x => new Dictionary<string, object>(x, StringComparer.InvariantCultureIgnoreCase));
            }
        }

        public async Task<IEnumerable<AnalysisAdditionalDataResultEntryModel>> GetAnalysesAdditionalDataForResultEntry(
            IEnumerable<string> sampleIds, IEnumerable<string> analysesCodes)
        {
            // An empty list returns an empty sequence without querying. These lists are not
            // checked for null, so Any() throws if either one is null.
            if (!sampleIds.Any() || !analysesCodes.Any())
            {
                return Enumerable.Empty<AnalysisAdditionalDataResultEntryModel>();
            }
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // The shared template is converted for Oracle on each call; the stored field
                // itself is not changed.
                var sql = IsOracle ? sqlAnalysesAdditionalDataResultEntry.ConvertToOracle() : sqlAnalysesAdditionalDataResultEntry;
                // date supplies ConfigurationConstants.MinValidDate to the template along with the
                // two lists.
                var result = await connection.QueryAsync<AnalysisAdditionalDataResultEntryModel>(sql, new { sampleIds, analysesCodes, date = ConfigurationConstants.MinValidDate, });
                connection.Close();
                return result;
            }
        }
    }
}
