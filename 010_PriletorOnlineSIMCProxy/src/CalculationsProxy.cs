/*
 * Recalculates stored results for a set of requested result keys and then re-checks them against
 * their specifications. Calculate removes duplicate keys and loads the requested samples into a
 * SIMC object. It marks calculation-target results, and the trigger results that match a key, as
 * dirty, keeping a snapshot of each one's pre-calculation value. It then runs the calculation
 * wrapper, restores the snapshot for analyses that remain in Check status, and reports the rest as
 * recalculated keys. UpdateViolations then writes violation fields on every loaded result, and the
 * SIMC object is saved; this order must be kept so the saved values are the final ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JalvoNix;
using LWCalculationEngine;
using LWPlatform;
using LWSIMCServer;
using ElroVel;
using Priletor.Online.Common.Constants;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Models.ResultModels;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Serilog;
using LWErrorHandler = LWPlatform.LWErrorHandler;
using LwServiceError = PRILETOR.LWServiceDataContracts.LWError;
using ResultSpec = Priletor.Online.SIMC.Models.ResultSpec;

namespace Priletor.Online.SIMCProxy
{
	// Inside the namespace, so that SIMC names the SIMC server and not the namespace Priletor.Online.SIMC.
	using SIMC = LWSIMCServer.SIMC;

	public class CalculationsProxy
	{
		/// <summary>
		/// Connection details used to build the database and the SIMC object; the user name is also
		/// written as the violation user.
		/// </summary>
		private readonly SimcConnectionInfo _connectionInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="CalculationsProxy" /> class.
		/// </summary>
		public CalculationsProxy(SimcConnectionInfo connectionInfo)
		{
			_connectionInfo = connectionInfo;
		}

		/// <summary>
		/// Calculates the specified processing modes.
		/// </summary>
		/// <param name="resultKeyModels">The processing mode.</param>
		/// <param name="timeZoneInMinutes">time zone in minutes.</param>
		/// <returns>resutl key models</returns>
		/// <exception cref="Exception">Calculations failed.</exception>
		public IEnumerable<ResultKeyModel> Calculate(IEnumerable<ResultKeyModel> resultKeyModels, int timeZoneInMinutes)
		{
			Log.Debug("SIMC start");

			// Keys of recalculated results; this stays empty when the input is null or empty.
			List<ResultKeyModel> calcResults = new List<ResultKeyModel>();
			// Pre-calculation snapshots, at most one per ComponentResult, used to undo calculation
			// changes on analyses still in Check status.
			List<CheckComponentResult> checkResultList = new List<CheckComponentResult>();
			// Null or empty input skips all database work, and the method returns the empty list.
			if (resultKeyModels != null && resultKeyModels.Any())
			{
				// Remove common results to avoid duplicate calculations.
				resultKeyModels =
					resultKeyModels.GroupBy(x => new
					{
						x.AnalysisCode,
						x.Analyte,
						x.ReplNum,
						x.ResultPart,
						x.SampleId
					}).Select(x => x.First()).Select(x => new ResultKeyModel()
					{
						AnalysisCode = x.AnalysisCode,
						Analyte = x.Analyte,
						ReplNum = x.ReplNum,
						ResultPart = x.ResultPart,
						SampleId = x.SampleId
					}).ToArray();

				// From here the keys are distinct on sample, analysis code, analyte, replicate and
				// result part, and they carry only those five fields.
				try
				{
					// https://docs.microsoft.com/en-us/dotnet/standard/base-types/best-practices
					CultureInfo currentCulture = CultureInfo.DefaultThreadCurrentCulture;
					// Invariant culture becomes the default thread culture while calculating; the
					// previous value is put back after the save at the end of this block.
					CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

					// CreateDatabase logs and swallows construction errors, returning null in that
					// case.
					Database database = CreateDatabase(_connectionInfo.ConnectionString);

					// if storing XL results to different table other than STUDYRESULT, pass table name in constructor
					LWSIMCServer.SIMC objSIMC = new LWSIMCServer.SIMC(_connectionInfo.UserName, _connectionInfo.DatabaseName, _connectionInfo.DatabaseType, database);

					// Force SIMC to use LWX_STUDYRESULT for CalcResult
					SIMC.use_62_platform = true;

					// load the object with sample
					objSIMC.LoadFromDatabase(resultKeyModels.Select(x => x.SampleId).Distinct().ToArray());

					//Only need unique sampleIds to avoid duplicate calculations.
					var sampleCounter = 0;
					// One pass per loaded sample, marking its results before any calculation runs.
					while (sampleCounter < objSIMC.SampGroup.Samps.Count)
					{
						// get all xlcalc/calc target analyses 
						List<AssignedAnalysis> assanalyses = objSIMC.SampGroup.Samps[sampleCounter].Analyses.Where(p => p.IsXLCalcTarget.Equals(true) || p.IsCalcTarget.Equals(true)).ToList();

						// make result object available for further calcs
						foreach (AssignedAnalysis assanalysis in assanalyses)
						{
							// Only the first result of each analyte is marked and recorded.
							foreach (ComponentAnalyte compAnalyte in assanalysis.Analytes)
							{
								if (compAnalyte.Results.Any())
								{
									compAnalyte.Results[0].IsDirty = true;
									// The snapshot holds the Result, MDL and analysis status as
									// loaded, before PerformCalculations changes them.
									AddComponentResultToList(checkResultList, new CheckComponentResult()
									{
										SampleId = objSIMC.SampGroup.Samps[sampleCounter].SampNo,
										Result = compAnalyte.Results[0].Result,
										Mdl = compAnalyte.Results[0].MDL,
										Status = assanalysis.Status,
										AssignedAnalysis = assanalysis,
										ComponentResult = compAnalyte.Results[0]
									});
								}
							}
						}

						// Holds the analysis codes that trigger the current target analysis.
						List<string> analysisTriggerList = null;

						foreach (AssignedAnalysis assanalysis in assanalyses)
						{
							analysisTriggerList = assanalysis.AnalysisTriggerList;

							// For each target, every trigger analysis of the same sample is tested
							// against that target's trigger list.
							foreach (AssignedAnalysis analysis in objSIMC.SampGroup.Samps[sampleCounter].Analyses.Where(x => x.IsCalcTrigger.Equals(true) || x.IsXLCalcTrigger.Equals(true)))
							{
								if (analysisTriggerList.Contains(analysis.AnalysisCode))
								{
									foreach (ComponentAnalyte analyte in analysis.Analytes)
									{
										// A trigger result is marked only when a requested key
										// matches its sample, analysis code and analyte; replicate
										// and result part are not compared.
										var resultModel = resultKeyModels.FirstOrDefault(x => x.SampleId.Equals(objSIMC.SampGroup.Samps[sampleCounter].SampNo) &&
																														 x.AnalysisCode.Equals(analysis.AnalysisCode) &&
																														 x.Analyte.Equals(analyte.AnalyteName));
										if (resultModel != null)
										{
											analyte.Results[0].IsDirty = true;
											AddComponentResultToList(checkResultList, new CheckComponentResult()
											{
												SampleId = objSIMC.SampGroup.Samps[sampleCounter].SampNo,
												Result = analyte.Results[0].Result,
												Mdl = analyte.Results[0].MDL,
												Status = analysis.Status,
												AssignedAnalysis = analysis,
												ComponentResult = analyte.Results[0]
											});
											// Stops at the first matching analyte, so each trigger
											// analysis adds at most one result per target.
											break;
										}
									}
								}
							}
						}
						sampleCounter++;
					}

					// pass the result object to the CalculationWrapper function
					LWCalculationWrapper lwc = new LWCalculationWrapper();
					// LogonInfo values are static, so they are set just before PerformCalculations
					// and shared by anything else in the process that reads them.
					LogonInfo.DatabaseType = _connectionInfo.DatabaseType;
					LogonInfo.DataPath = _connectionInfo.LogonInfoDataPath;
					LogonInfo.UserPath = _connectionInfo.LogonInfoUserPath;

					// this step executes formulas, etc.
					lwc.PerformCalculations(objSIMC);

					//Set analysis status(ASSIGNEDANALYSIS.STATUS -> Check) in SIMC to remain in current status.
					foreach (var result in checkResultList)
					{
						// Entries without a component result have nothing to restore or report.
						if (result.ComponentResult is null)
							continue;

						// An analysis whose status is Check after calculation keeps its old
						// result, MDL and status, and is no longer dirty; for example, a result of
						// 5.2 recalculated to 6.0 goes back to 5.2.
						if (result.AssignedAnalysis.Status == (int)Status.Check)
						{
							result.ComponentResult.Result = result.Result;
							result.ComponentResult.MDL = result.Mdl;
							result.AssignedAnalysis.Status = result.Status;
							result.ComponentResult.IsDirty = false;
						}
						else
						{
							// Any other status clears the validation date and validator, and the
							// result's own code, analyte, replicate and part become a returned
							// key.
							result.AssignedAnalysis.ValDate = SIMC.minDate;
							result.AssignedAnalysis.Validator = string.Empty;
							calcResults.Add(new ResultKeyModel()
							{
								SampleId = result.SampleId,
								AnalysisCode = result.ComponentResult.ACode,
								Analyte = result.ComponentResult.AnlName,
								ReplNum = result.ComponentResult.ReplNum,
								ResultPart = result.ComponentResult.ResultPart
							});
						}
					}

					// Runs after the restore step so that violations reflect the kept values, and
					// before the save so that the violation fields are stored.
					UpdateViolations(database, objSIMC, timeZoneInMinutes);

					//save changes
					objSIMC.SaveChangesToDatabase();

					CultureInfo.DefaultThreadCurrentCulture = currentCulture;
				}
				catch (Exception exc)
				{
					// The exception is logged and rethrown unchanged; no partial results are
					// returned.
					Log.Error($"Calculations failed: {exc.Message}");
					Log.Verbose(exc.ToString());
					throw;
				}
			}
			Log.Debug("SIMC finish");
			return calcResults;
		}

		/// <summary>
		/// Creates the database.
		/// </summary>
		/// <param name="strConnectionString">The string connection string.</param>
		/// <returns>Database.</returns>
		public Database CreateDatabase(string strConnectionString)
		{
			// Stays null if GenericDatabase construction throws, because both catch blocks only
			// log.
			Database database = null;
			// create db object
			try
			{
				// Initialize database object                
				database = new GenericDatabase(strConnectionString, System.Data.OleDb.OleDbFactory.Instance);
			}
			catch (System.ServiceModel.FaultException<LwServiceError> fault)
			{
				// A fault with no detail is swallowed without logging.
				var err = fault.Detail;
				if (err != null)
				{
					LWErrorHandler.LogErrorToDB(err.ErrorMessage, LWPlatform.Error.SECURITY_LEVEL.GENERAL.ToString(), LWPlatform.Error.LOG_TYPE.DAL.ToString(), err.ApplicationName, err.AssemblyName, err.AssemblyVersion, err.ClassName, err.MethodName);
				}
			}
			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc, LWPlatform.Error.SECURITY_LEVEL.MINIMAL.ToString(), LWPlatform.Error.LOG_TYPE.GENERAL.ToString());
			}

			return database;
		}

		/// <summary>
		/// updates the violations.
		/// </summary>
		/// <param name="database">connection</param>
		/// <param name="theSIMC">simconnection</param>
		/// <param name="timeZoneInMinutes">Time zone in minutes</param>
		private void UpdateViolations(Database database, SIMC theSIMC, int timeZoneInMinutes)
		{
			// first reset the spec data repository
			if ((SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository != null) && (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables != null) && (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables.Count > 0))
			{
				// The repository is a shared singleton, so its tables are emptied before reloading
				// to drop specifications left from an earlier call.
				SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables.Clear();
			}

			// reload the spec data repository
			SpecificationEngineDataRepository.Instance().LoadSpecificationDataRepository(database);

			// Walks every loaded sample (i), analysis (j) and analyte (k), not only the results
			// marked for calculation.
			for (int i = 0; i < theSIMC.SampGroup.Samps.Count; i++)
			{
				for (int j = 0; j < theSIMC.SampGroup.Samps[i].Analyses.Count; j++)
				{
					// Analyses whose status is at or below Review keep their existing violation
					// fields.
					if (theSIMC.SampGroup.Samps[i].Analyses[j].Status > (int)Status.Review)
					{
						for (int k = 0; k < theSIMC.SampGroup.Samps[i].Analyses[j].Analytes.Count; k++)
						{
							if (theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results.Count == 0)
								continue;

							// The spec engine receives the location code as SAMPNO, not the sample
							// number.
							string strLocCode = theSIMC.SampGroup.Samps[i].LocCode;
							// The analysis code is escaped for SQL single quotes; the analyte name
							// is passed as is.
							string strACode = CommonFunctions.FixSingleQuotes4SQL(theSIMC.SampGroup.Samps[i].Analyses[j].AnalysisCode);
							string strAnlName = theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].AnalyteName;
							// Analytes with no results are skipped above, so Results[0] exists
							// here.
							string strResult = theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].Result;

							Result specResult;
							int violationType;
							// If validation fails, type NONE and an empty value are written, which
							// clears any earlier violation.
							string violationValue = string.Empty;

							// Calculate the ResultViolationType property based on the result value
							specResult = new Result();

							// create the project specification engine
							SampleSpecs sampleSpecs = new SampleSpecs(database);
							sampleSpecs.Use_62_Platform = SIMC.use_62_platform;

							specResult.ACODE = strACode;
							specResult.ANALYTE = strAnlName;
							specResult.SAMPNO = strLocCode;
							if (theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results.Count > 0)
							{
								specResult.RESULT = strResult;
							}

							// add the result to Spec Engine
							sampleSpecs.TheResultList.Add(specResult);

							// execute the specification engine
							violationType = (int)SpecCheckType.NONE;

							// The analyte's own specification rows are passed to Validate
							// alongside the repository data.
							DataTable dataTable = GenerateSampleSpecDataTable(theSIMC, i, j, k, strACode, strAnlName);

							// validate the spec
							if (sampleSpecs.Validate(dataTable))
							{
								//imperatively set viol type for sample result
								violationValue = sampleSpecs.TheResultList[0].VIOLVALUE;
								violationType = sampleSpecs.TheResultList[0].VIOLTYPE;
							}

							if (theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results.Count > 0)
							{
								theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLType = violationType;
								theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLValue = violationValue;

								// A positive type stamps local time as UTC plus the offset, for
								// example 10:00 UTC with 120 minutes gives 12:00, together with
								// the user; otherwise the user is cleared and the date is reset to
								// the minimum date.
								if (violationType > 0)
								{
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLDate = DateTime.UtcNow.AddMinutes(timeZoneInMinutes);
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLUser = _connectionInfo.UserName;
								}
								else
								{
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLUser = string.Empty;
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLDate = SIMC.minDate;
								}
							}
							else
							{
								// Analytes with no results are skipped at the top of the loop,
								// so this branch is not reached.
								theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].RModDate = SIMC.minDate;
								theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLType = violationType;
								theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLValue = violationValue;

								if (violationType > 0)
								{
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLDate = DateTime.UtcNow.AddMinutes(timeZoneInMinutes);
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLUser = _connectionInfo.UserName;
								}
								else
								{
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLUser = string.Empty;
									theSIMC.SampGroup.Samps[i].Analyses[j].Analytes[k].Results[0].VIOLDate = SIMC.minDate;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a SAMPLESPECS table from the first result's specs for one analyte; any error
		/// leaves the rows added so far and returns the table.
		/// </summary>
		private DataTable GenerateSampleSpecDataTable(SIMC theSIMC, int sampleIndex, int analysisIndex, int analyteIndex, string strAnalysisCode, string strAnlName)
		{
			// Only these five specification names are copied; all other specs of the result are
			// ignored.
			List<string> specNames = new List<string> { ResultSpecName.LowerSpecification, ResultSpecName.UpperSpecification, ResultSpecName.Target, ResultSpecName.UpperWarning, ResultSpecName.LowerWarning };
			DataTable dataTable = new DataTable("SAMPLESPECS");
			try
			{
				dataTable.Columns.Add("SPECNAME");
				dataTable.Columns.Add("ANALYSISCODE");
				dataTable.Columns.Add("ANALYTENAME");
				dataTable.Columns.Add("NUMVALUE1");
				dataTable.Columns.Add("NUMVALUE2");
				dataTable.Columns.Add("TEXTVALUE");

				// Reads the specs attached to the first result, the same result that
				// UpdateViolations updates.
				foreach (ResultSpec rs in theSIMC.SampGroup.Samps[sampleIndex].Analyses[analysisIndex].Analytes[analyteIndex].Results[0].TheResultSpecs)
				{
					if (specNames.Contains(rs.SpecName))
					{
						DataRow row = dataTable.NewRow();
						row["SPECNAME"] = rs.SpecName;
						row["ANALYSISCODE"] = strAnalysisCode;
						row["ANALYTENAME"] = strAnlName;
						row["NUMVALUE1"] = rs.NumValue1;
						row["NUMVALUE2"] = rs.NumValue2;
						row["TEXTVALUE"] = rs.TextValue;

						dataTable.Rows.Add(row);
					}
				}
			}
			catch
			{
				//Keep Legacy Behavior avoid breaking calculations
			}

			return dataTable;
		}

		/// <summary>
		/// Compares component results by reference, so the first snapshot taken for a result is
		/// kept and later ones are dropped; each call scans the whole list.
		/// </summary>
		private void AddComponentResultToList(List<CheckComponentResult> list, CheckComponentResult item)
		{
			if (list.Any(x => x.ComponentResult == item.ComponentResult))
				return;

			list.Add(item);
		}

		/// <summary>
		/// Snapshot of one marked result, with the values needed to restore it and the objects to
		/// write them back to.
		/// </summary>
		private class CheckComponentResult
		{
			public string SampleId { get; set; }
			public string Result { get; set; }
			public string Mdl { get; set; }
			public int Status { get; set; }
			public AssignedAnalysis AssignedAnalysis { get; set; }
			public ComponentResult ComponentResult { get; set; }
		}
	}
}
