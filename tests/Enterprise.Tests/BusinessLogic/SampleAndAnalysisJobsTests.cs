using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Implementation;
using Priletor.Online.BusinessLogic.Logic.Implementation.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultEntry;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.Models.SampleModels;
using Priletor.Online.SIMC.Models;
using Newtonsoft.Json.Linq;
using Enterprise.Tests.LWPlatform033;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	/// <summary>
	/// The sample login, result entry, validation, edit and analysis jobs, through the save
	/// pipeline's own validators, status rules, checksums and scripts.
	/// </summary>
	public class SampleAndAnalysisJobsTests
	{
		private class Config : IApplicationConfig
		{
			public CharSetType CharSetType { get; set; }
		}

		private static readonly AuditAndAccessTests.Context Context = AuditAndAccessTests.User();

		/// <summary>The shared save pipeline with its script steps open to the tests.</summary>
		private class Saver : TotalSaveLogic<SampleDetailsModel, SampleDetailsSampleModel, SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel>
		{
			public Saver() : base(Context, null, null, null, null, null, new AuditTrailLogic(Context, null), null, null, null, new ResultQueries(Context, null),
				null, null, null, null, null, null, null, null, null, null, null, null, null) { }

			public void RemoveAnalysis(QBulk bulk, string sampleId, string analysisCode, IAuditTrailLog log) => AddRemoveAnalysisScript(bulk, sampleId, new[] { analysisCode }, log, null);

			public void DeleteResults(QBulk bulk, SampleDetailsAnalysisModel analysis, IAuditTrailLog log) => AddDeleteAnalysisResultsScript(bulk, analysis, log);
		}

		private static string Sample(SampleField field) => SampleMapping.Map[field].QueryAlias;

		private static string Analysis(AnalysisField field) => AnalysisMapping.Map[field].QueryAlias;

		private static string Result(ResultField field) => ResultMapping.Map[field].QueryAlias;

		/// <summary>The rights of a user who may log in, edit and add components.</summary>
		private static SamplesAnalysesPermissionsModel Rights(bool exists) => new SamplesAnalysesPermissionsModel
		{
			RoleSampleEnter = true,
			RoleSampleEdit = true,
			RoleSampleRead = true,
			SampleExists = exists,
			AddComps = true
		};

		private static List<object> Values(QBulk bulk) =>
			bulk.DynamicParameters.ParameterNames.Select(name => bulk.DynamicParameters.Get<object>(name)).ToList();

		private static AuditTrailLog.AuditTrailLogBox.AuditTrailLogBoxFactory AuditFactory() =>
			new AuditTrailLog.AuditTrailLogBox.AuditTrailLogBoxFactory(new ChecksumGenerator(Context, null, null));

		private static SampleLoginValidator LoginValidator()
		{
			var config = new Config();
			return new SampleLoginValidator(new AnalysisValidator<LoginResultModel, LoginSpecModel>(Context, new ResultValidator<LoginSpecModel>(config), config), config);
		}

		private static LoginSampleModel NewLoginSample(params SampleLoginConfigurationModel[] template) => new LoginSampleModel
		{
			SampleId = "S1",
			IsNew = true,
			AccessRightsAndPermissions = new[] { Rights(false) },
			Template = new SampleLoginConfigTemplateModel { SampleLoginConfiguration = template },
			UserFields = new Dictionary<string, object>(),
			UserFieldDescriptions = new List<Priletor.Online.Models.PageModels.FieldModel>()
		};

		/// <summary>
		/// Sample login: a template makes its mandatory fields required on a new sample, and an
		/// analysis whose analyst is not allowed is reported under the analysis and sample.
		/// </summary>
		[Fact]
		public void SampleLoginChecksTheTemplateAndTheAssignments()
		{
			var sample = NewLoginSample(new SampleLoginConfigurationModel { TableName = "SAMPLE", FieldName = "PROJECT", Mandatory = true });
			sample.Analyses = new[] { new LoginAnalysisModel { SampleId = "S1", AnalysisCode = "PH", IsAnalystCorrect = false, AccessRightsAndPermissions = Rights(false) } };

			var errors = LoginValidator().DoValidation(sample, false).ToList();

			var project = Assert.Single(errors.OfType<SampleFieldValidationModel>());
			Assert.Equal(SampleField.Project, project.Field);
			Assert.Equal("Field is required.", project.Message);
			Assert.Contains(errors, e => e.Name == "Analysis|PH|S1" && e.Message == "Selected analyst is not valid for assignment.");

			sample.SampleFields[Sample(SampleField.Project)] = "P-7";
			sample.Analyses.Single().IsAnalystCorrect = true;
			Assert.Empty(LoginValidator().DoValidation(sample, false));
		}

		/// <summary>
		/// Sample login reports a sample field that the template does not offer as read-only, and
		/// passes over a key that names no sample field.
		/// </summary>
		[Fact]
		public void SampleLoginReportsFieldsTheTemplateLeavesOut()
		{
			var sample = NewLoginSample(new SampleLoginConfigurationModel { TableName = "SAMPLE", FieldName = "PROJECT" });
			sample.SampleFields[Sample(SampleField.Project)] = "P-7";
			sample.SampleFields[Sample(SampleField.Repname)] = "Lab";
			sample.SampleFields["notASampleField"] = "x";

			var error = Assert.Single(LoginValidator().DoValidation(sample, false).OfType<SampleFieldValidationModel>());
			Assert.Equal(SampleField.Repname, error.Field);
			Assert.Equal("Field is readonly.", error.Message);
		}

		/// <summary>
		/// Mobile sync checks no roles; a sample it creates has no stored copy yet and is
		/// validated like any new sample.
		/// </summary>
		[Fact]
		public void SyncedNewSamplesAreValidatedWithoutAStoredCopy()
		{
			var config = new Config();
			var validator = new SampleValidator<SyncAnalysisModel, SyncResultModel, SyncSpecModel>(new AnalysisValidator<SyncResultModel, SyncSpecModel>(Context, new ResultValidator<SyncSpecModel>(config), config), config);
			var sample = new SyncSampleModel
			{
				SampleId = "S1",
				IsNew = true,
				SkipCheckRoles = true,
				AccessRightsAndPermissions = new[] { Rights(false) },
				UserFields = new Dictionary<string, object>(),
				UserFieldDescriptions = new List<Priletor.Online.Models.PageModels.FieldModel>()
			};

			Assert.Empty(validator.DoValidation(sample, false));
		}

		/// <summary>
		/// Result entry: a single analysis whose result is entered becomes "Manually entered", and
		/// a multi-component analysis missing a specified component goes back to pending; each
		/// change is queued with its audit entry.
		/// </summary>
		[Fact]
		public void EnteredResultsMoveTheAnalysisStatus()
		{
			var manager = new StatusTransitionsTotalAnalysisManager<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>(
				Context, new AnalysisQueries(null, Context, null), new AuditTrailLogic(Context, null));
			var single = new ResultEntryAnalysisModel { SampleId = "S1", AnalysisCode = "PH" };
			single.Results.Add(new ResultEntryResultModel { Analyte = "PH", ResultFields = { [Result(ResultField.Result)] = "7.1" } });
			var multi = new ResultEntryAnalysisModel
			{
				SampleId = "S1",
				AnalysisCode = "$METALS",
				Specifications = new[] { new ResultEntrySpecificationModel { Analyte = "Cu" }, new ResultEntrySpecificationModel { Analyte = "Zn" } }
			};
			multi.Results.Add(new ResultEntryResultModel { Analyte = "cu", ResultFields = { [Result(ResultField.Result)] = "0.2" } });

			var factory = AuditFactory();
			var bulk = new QBulk(false);
			var log = factory.Get().Add(new AuditTrailFullObjectConfigurationModel { RequiredGlobal = true });
			manager.SetAnalysisStatus(bulk, single, log);
			manager.SetAnalysisStatus(bulk, multi, log);
			factory.Save(bulk, false, 0);

			Assert.Equal((int)AnalysisStatus.ManuallyEntered, single.AnalysisFields[Analysis(AnalysisField.Astatus)]);
			Assert.Equal((int)AnalysisStatus.AnalysisPending, multi.AnalysisFields[Analysis(AnalysisField.Astatus)]);
			var values = Values(bulk);
			Assert.Contains("Manually entered", values);
			Assert.Contains("Analysis pending", values);
			Assert.Contains("S1|$METALS", values);
		}

		/// <summary>
		/// Validate samples: the reviewed sample's analyses are checked for their analyst,
		/// instrument and method reference, each failure under the analysis and sample.
		/// </summary>
		[Fact]
		public void ReviewedAnalysesAreCheckedForTheirAssignments()
		{
			var config = new Config();
			var validator = new ResultEntryValidator(new AnalysisValidator<ResultEntryResultModel, ResultEntrySpecificationModel>(Context, new ResultValidator<ResultEntrySpecificationModel>(config), config), config);
			var sample = new ValidateSamplesSampleModel
			{
				SampleId = "S1",
				AccessRightsAndPermissions = new[] { Rights(false) },
				Analyses = new[] { new ResultEntryAnalysisModel { SampleId = "S1", AnalysisCode = "PH", IsInstrumentCorrect = false, IsMethodRefCorrect = false, AccessRightsAndPermissions = Rights(false) } }
			};

			var errors = validator.DoValidation(sample, false).ToList();

			Assert.Equal(new[] { "Selected instrument is not valid for assignment.", "Entered method reference is not from picklist." }, errors.Select(e => e.Message));
			Assert.All(errors, e => Assert.Equal("Analysis|PH|S1", e.Name));
		}

		/// <summary>
		/// Sample details: only the sample's own field messages reach the caller, keyed by the
		/// field; a due date sent empty is required, one that is no date is reported as invalid.
		/// </summary>
		[Fact]
		public void SampleDetailsReportTheDueDateByField()
		{
			var config = new Config();
			var validator = new SampleDetailsSaveValidator(new AnalysisValidator<SampleDetailsResultModel, SampleDetailsSpecModel>(Context, new ResultValidator<SampleDetailsSpecModel>(config), config), config);
			var sample = new SampleDetailsSampleModel { SampleId = "S1", AccessRightsAndPermissions = new[] { Rights(false) } };
			sample.SampleFields[Sample(SampleField.DueDate)] = null;

			Assert.Equal(new[] { Tuple.Create("DueDate", "DueDate date is required.") }, validator.Validate(sample, false));

			sample.SampleFields[Sample(SampleField.DueDate)] = "tomorrow";
			Assert.Equal(new[] { Tuple.Create("DueDate", "Not valid value for DueDate.") }, validator.Validate(sample, false));
		}

		/// <summary>
		/// Analysis operations: an operation name the program does not know is refused before
		/// anything is read, and a bulk request without items does nothing.
		/// </summary>
		[Fact]
		public void UnknownAnalysisOperationsAreRefused()
		{
			var logic = new AnalysisLogic(Context, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

			var single = Assert.Throws<LogicValidationException>(() => logic.PerformOperationAsync(new AnalysisOperationModel { SampleId = "S1", AnalysisId = "PH", Operation = "approve" }).GetAwaiter().GetResult());
			Assert.Equal("Operation is not allowed.", single.Message);
			Assert.Throws<LogicValidationException>(() => logic.PerformOperationAsync(new BulkAnalysesOperationModel { Operation = "approve" }).GetAwaiter().GetResult());
			logic.PerformOperationAsync(new BulkAnalysesOperationModel { Operation = AnalysisOperations.Validate.GetTitle(), Items = new BulkAnalysesOperationItemModel[0] }).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Workload queue reorder: nothing is reordered without samples or copies.
		/// </summary>
		[Fact]
		public void ReorderNeedsSamplesAndACount()
		{
			var logic = new WorkloadQueueLogic(Context, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

			Assert.Throws<LogicValidationException>(() => logic.ReorderOperation(new string[0], "SAMP_NOT_READY", 1).GetAwaiter().GetResult());
			Assert.Throws<LogicValidationException>(() => logic.ReorderOperation(new[] { "S1" }, "SAMP_NOT_READY", 0).GetAwaiter().GetResult());
		}

		/// <summary>
		/// Workload queue sample page: the values of a field report the total over all pages, so a
		/// client asking two of five values knows more follow.
		/// </summary>
		[Fact]
		public void FieldValuesOfTheSamplePageCountAllPages()
		{
			var values = FakeService<IFieldValueQueries>.Create((operation, args) =>
				Task.FromResult<IEnumerable<IdValueModel>>(new[] { new IdValueModel { Id = "A", Total = 5 }, new IdValueModel { Id = "B", Total = 5 } }));
			var logic = new WorkloadQueueLogic(Context, null, values, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

			var page = logic.GetFieldValues("sampleId", new PageRequest<FieldValuesFilter> { Take = 2, Filter = new FieldValuesFilter() }).Result;

			Assert.Equal(5, page.TotalCount);
		}

		/// <summary>
		/// Sample login writes the fields under the query-alias keys the save models use, so a
		/// collected date whose web name differs still reaches its column.
		/// </summary>
		[Fact]
		public void LoggedInSampleFieldsReachTheirColumns()
		{
			var logic = new SampleLogic(null, null, null, null, null, null, null, null, null, null, null, null, null, Context, null, null, null, null, null, null, null, null, null, new AuditTrailLogic(Context, null), null, null, null, null, null, null, null, null, null);
			var collected = new DateTime(2021, 3, 4);
			var sample = new LoginSampleModel { SampleId = "AA00001" };
			sample.SampleFields[Sample(SampleField.Sampno)] = "AA00001";
			sample.SampleFields[Sample(SampleField.Collected)] = collected;
			sample.SampleFields[Sample(SampleField.Project)] = "P-7";
			var bulk = new QBulk(false);

			logic.ApplyInsertScript(bulk, bulk.DynamicParameters, sample, AuditFactory().Get().Add(new AuditTrailFullObjectConfigurationModel()), false);

			var sql = bulk.ToString();
			Assert.Contains("INSERT INTO SAMPLE", sql);
			Assert.Contains("COLDATE", sql);
			Assert.Contains("PROJECT", sql);
			Assert.Contains(collected, Values(bulk));
		}

		/// <summary>
		/// A pre-login group code brings its member containers onto the sample: as a new container
		/// list, or next to the containers the sample already lists.
		/// </summary>
		[Fact]
		public void PreLoginGroupCodesBringTheirContainers()
		{
			JObject Member(string code) => new JObject
			{
				["code"] = code, ["description"] = code, ["department"] = "LAB", ["replicatesNumber"] = 0, ["price"] = 2.5, ["replicatesMethod"] = "",
				["methodAppliedOnReplicates"] = "", ["specialInformationForm"] = "", ["invoicable"] = true, ["reportable"] = true
			};
			var samples = new[]
			{
				new Priletor.Online.SIMC.Models.Sample { SampNo = "S1", SampleUserFields = new UserField[0], Analyses = new object[] { new AssignedAnalysis { AnalysisCode = "#KIT" } } },
				new Priletor.Online.SIMC.Models.Sample { SampNo = "S2", SampleUserFields = new UserField[0], Analyses = new object[] { new AssignedAnalysis { AnalysisCode = "#KIT" }, new Containers { Items = new[] { new Container { ContainerCode = "@JAR" } } } } }
			};
			var xml = new StringWriter();
			new XmlSerializer(typeof(SIMC)).Serialize(xml, new SIMC { SampleGroup = new SampleGroup { Samples = samples } });
			var answers = new Dictionary<string, object>
			{
				["GetPreLoginGroupConfiguration"] = Task.FromResult(xml.ToString()),
				["GetAvailableGroupAnalysesList"] = Task.FromResult<IEnumerable<JObject>>(new[] { Member("PH"), Member("@JAR"), Member("@VIAL") }),
				["GetCalculationsByAnalysisCodesAsync"] = Task.FromResult(Enumerable.Empty<Priletor.Online.Models.CalculationModels.CalculationModel>()),
				["GetBasicAttachments"] = Task.FromResult(Enumerable.Empty<AttachmentQueryModel>()),
				["GetCurrentUserFieldDescriptions"] = Task.FromResult(Enumerable.Empty<Priletor.Online.Models.PageModels.FieldModel>()),
				["GetAllAsync"] = Task.FromResult(Enumerable.Empty<UserProfileModel>())
			};
			T Fake<T>() => FakeService<T>.Create((operation, args) => answers[operation]);
			var logic = new SampleLoginLogic(Fake<ISampleLoginQueries>(), Fake<IAnalysisQueries>(), null, Fake<IAttachmentQueries>(), Context, null, null, null, null, null, null, Fake<ICalculationLogic>(),
				null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, Fake<IUserProfileRepository>(), Fake<IFieldQueries>(), null, null, null, null, null);

			var containers = logic.GetPreLoginGroupConfiguration("KITS").Result.Select(s => s.Analyses.OfType<Containers>().Single().Items.Select(c => c.ContainerCode)).ToList();

			Assert.Equal(new[] { "@JAR", "@VIAL" }, containers[0]);
			Assert.Equal(new[] { "@JAR", "@VIAL" }, containers[1]);
		}

		/// <summary>
		/// Removing an analysis from a sample unlinks it only from that sample's containers, and
		/// deleting a stored component of it is audited.
		/// </summary>
		[Fact]
		public void RemovedAnalysesAndComponentsStayWithinTheirSample()
		{
			var factory = AuditFactory();
			var log = factory.Get().Add(new AuditTrailFullObjectConfigurationModel { RequiredGlobal = true });
			var removal = new QBulk(false);
			new Saver().RemoveAnalysis(removal, "S1", "PH", log);

			Assert.Contains("DELETE FROM CONTAINER_ANALYSIS WHERE ACODE = @ACODE AND CONT_NO IN (SELECT CONT_NO FROM CONTAINER_HEADER WHERE OBJID = @SAMPNO)", removal.ToString());

			var stored = new AnalysisSyncModel { Results = new[] { new ResultSyncModel { ResultFields = new Dictionary<string, object> { [Result(ResultField.Analyte)] = "Cu" } } } };
			var analysis = new SampleDetailsAnalysisModel { SampleId = "S1", AnalysisCode = "$METALS", Origin = stored, DeletedResults = new[] { "cu" } };
			var deletion = new QBulk(false);
			new Saver().DeleteResults(deletion, analysis, log);
			factory.Save(deletion, false, 0);

			Assert.Contains("Component deleted", Values(deletion));
		}

		/// <summary>
		/// At login a narrative analysis counts as entered only for a result the user typed: a
		/// result taken from the analysis' default leaves the status alone, an empty one is pending.
		/// </summary>
		[Fact]
		public void LoginStatusFollowsTypedResultsButNotDefaults()
		{
			var manager = new StatusTransitionsLoginAnalysisManager(Context, new AuditTrailLogic(Context, null));
			LoginAnalysisModel Narrative(string text, bool fromDefault)
			{
				var analysis = new LoginAnalysisModel { SampleId = "S1", AnalysisCode = "!NOTE" };
				analysis.Results.Add(new LoginResultModel { AutomaticallyAddedFromDefault = fromDefault, ResultFields = { [Result(ResultField.Result)] = text } });
				return analysis;
			}
			var typed = Narrative("clear", false);
			var byDefault = Narrative("clear", true);
			var empty = Narrative("", false);
			var factory = AuditFactory();
			var log = factory.Get().Add(new AuditTrailFullObjectConfigurationModel { RequiredGlobal = true });

			foreach (var analysis in new[] { typed, byDefault, empty })
			{
				manager.SetAnalysisStatus(new QBulk(false), analysis, log);
			}

			Assert.Equal((int)AnalysisStatus.ManuallyEntered, typed.AnalysisFields[Analysis(AnalysisField.Astatus)]);
			Assert.False(byDefault.AnalysisFields.ContainsKey(Analysis(AnalysisField.Astatus)));
			Assert.Equal((int)AnalysisStatus.AnalysisPending, empty.AnalysisFields[Analysis(AnalysisField.Astatus)]);
		}

		/// <summary>
		/// Result checksums upper-case the sample and analysis but not the result, so a changed
		/// result changes the checksum and a differently cased key does not.
		/// </summary>
		[Fact]
		public void ResultChecksumsCoverTheResultButNotTheCaseOfItsKeys()
		{
			var generator = new ChecksumGenerator(Context, null, null);
			string Checksum(string sampleId, string analysisCode, string result) => generator.GenerateChecksum(new ResultChecksumModel
			{
				SampleId = sampleId, AnalysisCode = analysisCode, Analyte = "pH", Result = result, ResultModifiedDate = new DateTime(2021, 1, 2), ViolationType = ResultViolationType.NoViolation
			});

			var stored = Checksum("S1", "PH", "7.1");

			Assert.False(string.IsNullOrEmpty(stored));
			Assert.Equal(stored, Checksum("s1", "ph", "7.1"));
			Assert.NotEqual(stored, Checksum("S1", "PH", "7.2"));
		}

		/// <summary>
		/// A default result is written by the analysis type: a single analysis gets a reported
		/// replicate row and the predefined status, a narrative its text, a group nothing.
		/// </summary>
		[Fact]
		public void DefaultResultsAreWrittenByAnalysisType()
		{
			var logic = new ResultLogic(Context, new ResultQueries(Context, null), new ChecksumGenerator(Context, null, null), null);
			var single = new QBulk(false);
			var narrative = new QBulk(false);
			var group = new QBulk(false);

			var key = logic.ApplyInsertDefaultResultScript(single, "S1", "PH", "pH", "7", null, ResultViolationType.NoViolation, "0.1", null, "pH units", null);
			Assert.Null(logic.ApplyInsertDefaultResultScript(narrative, "S1", "!NOTE", null, "clear", null, ResultViolationType.NoViolation, null, null, null, null));
			Assert.Null(logic.ApplyInsertDefaultResultScript(group, "S1", "#PACK", null, "7", null, ResultViolationType.NoViolation, null, null, null, null));

			Assert.Equal(new[] { "S1", "PH", "pH" }, new[] { key.SampleId, key.AnalysisCode, key.Analyte });
			var sql = single.ToString();
			Assert.Contains("UPDATE ANALYSIS", sql);
			Assert.Contains("INSERT INTO RESULT", sql.ToUpperInvariant());
			Assert.Contains(AnalysisStatus.Predefined, Values(single));
			Assert.Contains("MEAN_AVG", Values(single));
			Assert.Contains("NTRLTS", narrative.ToString());
			Assert.Contains("clear", Values(narrative));
			Assert.False(group.Any());
		}

		/// <summary>
		/// A result whose start lies after its end is reported on the start date, named by the
		/// field first and carrying the end date it was compared with.
		/// </summary>
		[Fact]
		public void ResultDatesOutOfOrderAreReportedOnTheEnteredDate()
		{
			var validator = new ResultValidator<LoginSpecModel>(new Config());
			var end = new DateTime(2021, 1, 1);
			var result = new LoginResultModel { SampleId = "S1", AnalysisCode = "PH", Analyte = "pH" };
			result.ResultFields[Result(ResultField.StartDate)] = new DateTime(2021, 1, 2);
			result.ResultFields[Result(ResultField.EndDate)] = end;

			var error = Assert.IsType<ResultFieldValidationModel>(Assert.Single(validator.DoValidation(result, false)));

			Assert.Equal(ResultField.StartDate, error.Field);
			Assert.Equal(end, error.RelatedFieldValue);
			Assert.StartsWith("StartDate|pH|PH|S1", error.Name);
		}
	}
}
