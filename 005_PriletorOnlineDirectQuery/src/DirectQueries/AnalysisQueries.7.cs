using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.SampleModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
	public partial class AnalysisQueries : IAnalysisQueries
	{
		private readonly IConnectionFactory _connectionFactory;
		private readonly IApplicationContext _applicationContext;

		public async Task<IDictionary<string, List<JObject>>> GetAvailableGroupAnalyseDictionariesTask(IEnumerable<string> groupAnalysisCodes)
		{
			var parameters = new DynamicParameters();
			var query = new QBuilder(parameters, IsOracle);
			var clause = "";

			if (groupAnalysisCodes != null && groupAnalysisCodes.Any())
			{
				if (groupAnalysisCodes.Any(groupAnalysisCode => StringExtensions.ToAnalysisType(groupAnalysisCode) != AnalysisType.Grp))
				{
					throw new ArgumentException("Only group analyses allowed for this query.");
				}

				parameters.Add("groupAnalysisCodes", groupAnalysisCodes);
				clause = "IN @groupAnalysisCodes";
			}
			else
			{
				clause = "LIKE ('#%')";
			}

			var sgTestsSource = query.AddSource("SGTESTS", "s");
			var analysesSource = query.AddSource(QJoin.LeftOuterJoin, "ANL_LIST", "a", string.Format("s.SGACODE = a.ACODE AND s.ACODE  {0}", clause));

			var fields = _analysisFieldsMap.Keys.ToList();
			foreach (var field in fields)
			{
				if (field == AnalysesFields.Reportable)
				{
					query.AddSelect(string.Format("(CASE WHEN {0} = 0 THEN 1 ELSE 0 END) AS {1}", 
						_analysisFieldsMap[field],
						AnalysesFields.Reportable.GetTitle()));
					continue;
				}
				if (field == AnalysesFields.Orderable)
				{
					query.AddSelect(string.Format("(CASE WHEN {0} = 0 THEN 1 ELSE 0 END) AS {1}",
						_analysisFieldsMap[field],
						AnalysesFields.Orderable.GetTitle()));
					continue;
				}

				analysesSource.GetField(_analysisFieldsMap[field], field.GetTitle(), false, false)
							  .Select();
			}

			await AddAvailableAnalysesCodesClause(query, parameters, null, false, false);

			sgTestsSource.GetField("ACODE", "groupCode", false, false)
						 .Select();

			sgTestsSource.GetField("SGANUM", null, false, false)
			   .Sort("ASC");

			var groupBy = (IsOracle ? "GROUPCODE" : "groupCode") ?? "";

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var dictionaries = (await connection.QueryAsync(query.ToString(), parameters))
				.ToList()
				.Select(x => (JObject)JToken.FromObject(x))
				.ToList()
				.GroupBy(j => j[groupBy])
				.ToDictionary(x => x.Key.ToString(), x => x.ToList());

				foreach (var analysesCollection in dictionaries)
				{
					if (IsOracle)
					{
						foreach (var analysis in analysesCollection.Value)
						{
							foreach (var field in fields.Select(x => x.GetTitle()))
							{
								if (analysis.ContainsKey(field)) continue;
								if (analysis.ContainsKey(field.ToUpperInvariant()))
								{
									analysis.Add(field, analysis[field.ToUpperInvariant()]);
									analysis.Remove(field.ToUpperInvariant());
								}
							}
						}
					}

					foreach (var analysis in analysesCollection.Value)
					{
						analysis.Add("analysisType", 
							analysis[AnalysisMapping.Map[AnalysisField.AnalysisType].WebName].ToString()
								.ToAnalysisType()
								.GetTitle());
						foreach (var field in new[] {AnalysesFields.Reportable, AnalysesFields.Orderable})
						{
							if (!analysis.ContainsKey(field.GetTitle())) continue;
							var val = analysis[field.GetTitle()].ToString();
							analysis[field.GetTitle()] = val != null ? val != "0" : (bool?)null;
						}
					}
				}

				return dictionaries;
			}
		}

		public async Task<IEnumerable<IDictionary<string, object>>> GetAnalysesSyncInfoAsync(
			IEnumerable<string> sampleIds, SampleSyncFilter sampleSyncFilter = null,
			IEnumerable<(string SampleId, string AnalysisId)> sampleAnalysisId = null)
		{
			var parameters = new DynamicParameters();
			var query = new QBuilder(parameters, IsOracle);
			QSource source;

			if (sampleAnalysisId != null)
			{
				var sampleAnalysys = QueryUtils.GetSampleAnalisisBySampleId(sampleAnalysisId, IsOracle);
				source = query.AddSource(QJoin.InnerJoin, $"ANALYSIS ({sampleAnalysys})", "E", "S.SAMPLEID = E.SAMPLEID");
			}
			else
			{
				parameters.Add("psampleids", sampleIds);
				source = query.AddSource(QJoin.InnerJoin, "ANALYSIS", "E", "S.SAMPLEID = E.SAMPLEID AND S.SAMPLEID IN @psampleids");
			}

			var resultsSource = query.AddSource(QJoin.LeftOuterJoin, "analysisresult", "R", "E.sampleid = R.sampleid AND E.analysisid = R.analysisid AND R.state not in ('C','T') and R.superseded = 0");

			var paramName = "analysetypeid";
			var analysisMap = _analysisFieldsMap.ToDictionary(key => (key.Key == AnalysesFields.AnalysisType)
				? "TYPE"
				: key.Key.GetTitle(false), value => value.Value);

			var syncAnalysisFieldJson = "sync_" + AnalysesFields.AnalysisIdString.GetTitle(false).ToLower();
			var syncAnalysisTypeJson = "sync_" +AnalysesFields.AnalysisType.GetTitle(false).ToLower();
			var sampleIdJson = "sync_" + QueryFields.SampleId.GetTitle(false).ToLower();
			var qtestnumJson = "sync_" + AnalysesFields.QtestNum.GetTitle(false).ToLower();
			
			sampleSyncFilter.Traverse(
				(sample, analysis, sqlStatements) =>
				{
					var parametersPair = new List<KeyValuePair<string, object>>();

					foreach (var sampleSyncItem in sample)
					{
						if (sampleSyncItem.Value.DontSend) continue;
						var sampleValue = $"'{sampleSyncItem.Key}'";
						if (analysis == null)
						{
							switch (sampleSyncItem.Key)
							{
								case "TURNAROUNDTIME":
									continue;
								case "SAMPLEID":
									{
										sampleValue = $"REPLACE(S.{sampleSyncItem.Value.MappedField}, '{SLExportCommon.PRIMARY_SEP}', '')";
										break;
									}
								case "TIMEZONEINMINUTES":
									{
										sampleValue = $"({_applicationContext.ConnectionInfo.TimeZoneInMinutes})";
										break;
									}
								case "SAMPLETYPE":
									{
										var sampleTypesInfoSnippet = query.AddSource(QJoin.InnerJoin, "SAMPLETYPE", "ST", string.Format("ST.{0} = S.{1}", SampleTypeMapping.Map[SampleTypeField.SampleType].DBName, SampleMapping.Map[SampleField.SampleType].DBName));
										sampleTypesInfoSnippet.GetField(SampleMapping.Map[SampleField.SampleType].DBName, ConstraintsWebDB.SAMPLE_TYPE, false, false).Select();
										sampleTypesInfoSnippet.GetField(SampleTypeMapping.Map[SampleTypeField.Description].DBName, ConstraintsWebDB.SAMPLE_DESCRIPTION, false, false).Select();
										break;
									}
								default:
									break;
							}
							var sampleParamName = $"p{sampleSyncItem.Key}_{sampleSyncItem.Value.GetHashCode()}0";
							if (IsOracle)
							{
								sampleValue = QueryUtils.ConvertToOracle(sampleValue);
							}
							query.AddSelect($"{sampleValue} AS {sampleParamName}");
							parametersPair.Add(new KeyValuePair<string, object>(sampleParamName, $"{sampleSyncItem.Key}"));
						}
						else
						{
							if (sampleSyncItem.Key == sampleIdJson) continue;
							var sampleParamName = $"p{sampleSyncItem.Key}_{sampleSyncItem.Value.GetHashCode()}0";
							var mapedValue = GetAnalysisSyncSql(source, sampleSyncItem, paramName);
							query.AddSelect($"{mapedValue} AS {sampleParamName}");
							parametersPair.Add(new KeyValuePair<string, object>(sampleParamName, $"{sampleSyncItem.Key}"));
						}
					}

					if (analysis == null) return Task.CompletedTask;
					foreach (var analysisSyncItem in analysis)
					{
						if (analysisSyncItem.Value.DontSend) continue;
						var mapedValue = GetAnalysisSyncSql(source, analysisSyncItem, paramName);
						var analysisParamName = string.Format("p{0}_{1}", analysisSyncItem.Key, analysisSyncItem.Value.GetHashCode());
						query.AddSelect(string.Format("{0} AS {1}", mapedValue, analysisParamName));
						parametersPair.Add(new KeyValuePair<string, object>(analysisParamName, string.Format("{0}", analysisSyncItem.Key)));
					}
					if (!parameters.ParameterNames.Contains(paramName))
					{
						parameters.Add(paramName, QtestnumMethodEnum.QtestnumFilled.GetHashCode());
					}

					var sampleIdSyncItem = analysis.Values.FirstOrDefault(f => f.ModelName == sampleIdJson);
					if (sampleIdSyncItem != null)
					{
						const string condition = @"(((E.type = 2 and E.qctype != 'N') or e.typecount = 0) or r.resultid is not null)";
						var expression = sqlStatements.QueryStatements[0].Clauses.FirstOrDefault(exp => exp.Contains(sampleIdSyncItem.MappedField)) ?? sqlStatements.WhereClauses[0].ToString().Trim();
						parametersPair.Add(string.IsNullOrEmpty(expression) 
											    ? new KeyValuePair<string, object>(condition, 1)
											    : new KeyValuePair<string, object>($"{expression} AND {condition}", 1));
					}
					else
					{
						parametersPair.Add(new KeyValuePair<string, object>($"(((((((((E.type NOT IN (0, 2) OR (E.type = 2 AND E.qctype = 'N')) AND {qtestnumJson} = " +
												  $"{QtestnumMethodEnum.QtestnumFilled.GetHashCode()}) OR ((E.type NOT IN (0, 2) OR (E.type = 2 AND E.qctype = 'N')) AND {qtestnumJson} = " +
												  $"{QtestnumMethodEnum.QtestnumCanceled.GetHashCode()}) OR ((E.type = 0 OR (E.type = 2 AND E.qctype != 'N')) AND E.typecount = 1 AND {qtestnumJson} = " +
												  $"{QtestnumMethodEnum.QtestnumCanceledTypeZero.GetHashCode()})) AND {syncAnalysisFieldJson} = E.{AnalysesFields.AnalysisIdString.GetTitle(false)}) " +
												  $"OR ((E.type = 2 OR (E.type = 0 AND E.typecount = 0)) AND {qtestnumJson} = {QtestnumMethodEnum.QtestnumCanceledTypeZero.GetHashCode()} AND " +
												  $"{syncAnalysisTypeJson} = E.deltatype)) OR ((E.type = 3 OR e.typecount = 0) AND {qtestnumJson} = {QtestnumMethodEnum.QtestnumInError.GetHashCode()} AND " +
												  $"{syncAnalysisFieldJson} = E.{QueryFields.AnalysisId.GetTitle(false)})) OR (((E.type = 2 and e.qctype != 'N') or e.typecount = 0) and {syncAnalysisFieldJson} = -1 AND {qtestnumJson} = {QtestnumMethodEnum.QtestnumInError.GetHashCode()})) " +
												  $"OR (R.resultid IS NOT NULL AND {qtestnumJson} = {QtestnumMethodEnum.QtestnumFilled.GetHashCode()}))", true));
					}

					return Task.CompletedTask;
				});

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				IDictionary<string, object>[] response;

				if (IsOracle)
					response = (await connection.QueryAsync(query.ToString(), parameters)).Select(s => NormalizeRecord((IDictionary<string, object>)s)).ToArray();
				else
					response = (await connection.QueryAsync(query.ToString(), parameters)).Select(k => (IDictionary<string, object>)k).ToArray();

				return response;
			}
		}

		private async Task AddAvailableAnalysesCodesClause(QBuilder query, DynamicParameters dynamicParameters, IEnumerable<string> matrices = null, bool disableAcodeLimiting = false, bool disableStateFiltering = false)
		{
			var sqlBase = getAvailableAnalysesCodesQuery;
			dynamicParameters.Add("userId", _applicationContext.UserId.Value);

			var stateClause = disableStateFiltering ? string.Empty : "AND (a.CURRENT_STATE IN (SELECT StateName FROM StateMaster WHERE ObjectType = 'ANALYSIS' AND Active = -1) OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'STATE_MGMT_ON' AND SYSMGRBVAL = -1))";
			var matrixClause = string.Empty;
			var aCodeLimitingClause = string.Empty;

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				if (!disableAcodeLimiting)
				{
					var aCodeLimitingSetting = await connection.ExecuteScalarAsync<string>($"SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SL_ACODE_LIMITING'");
					var limitingAcodes = string.IsNullOrEmpty(aCodeLimitingSetting) ? Enumerable.Empty<string>() : aCodeLimitingSetting.Split(',').Select(x => x.Trim());

					foreach (var aCode in limitingAcodes)
					{
						aCodeLimitingClause += $" AND a.ACODE NOT LIKE '{QueryUtils.EscapeSymbolsForVarchar(aCode)}%'";
					}
				}

				if (matrices != null && matrices.Any())
				{
					var matrixSetting = await connection.ExecuteScalarAsync<int>("SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'FILTER_BY_MATRIX'");

					if (matrixSetting != 0)
					{
						query.AddSource(QJoin.LeftOuterJoin, "ANL_MATRIX", "am", $"a.ACODE = am.ACODE");
						dynamicParameters.Add("matrices", matrices);
						matrixClause = " AND am.MATRIX IN @matrices";
					}
				}
			}

			sqlBase = sqlBase.Replace("{stateClause}", stateClause);
			sqlBase = sqlBase.Replace("{matrixClause}", matrixClause);
			sqlBase = sqlBase.Replace("{aCodeLimitingClause}", aCodeLimitingClause);

			sqlBase = IsOracle ? QueryUtils.ConvertToOracle(sqlBase) : sqlBase;
			query.GetFilter().AddExpression(sqlBase);
		}

		private Dictionary<string, object> NormalizeRecord(IDictionary<string, object> x)
		{
			return new Dictionary<string, object>(x.Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes), StringComparer.InvariantCultureIgnoreCase);
		}
	}
}
