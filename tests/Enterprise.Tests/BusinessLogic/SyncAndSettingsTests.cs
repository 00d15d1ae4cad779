/*
 * Checks how raw query rows become sync models and how stored system manager options are read. The
 * rows are dictionaries keyed by query aliases from the sample, analysis and result field maps.
 * ToSampleSyncModel joins sample rows with analysis rows by sample id, and ToAnalysisSyncModel
 * groups analysis rows by sample and then by analysis code. The resulting models are read back
 * through web names. Options are typed by their field type code, and some settings are clamped or
 * given defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.SystemManagerModels;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	public class SyncAndSettingsTests
	{
		/// <summary>
		/// Builds one sample row as a query would return it. Keys come from SampleMapping's query
		/// aliases where a map entry exists and from literal column names otherwise, so a renamed
		/// alias keeps these rows valid. DoInv is stored as -1, which the sync model reads back as
		/// true.
		/// </summary>
		private static Dictionary<string, object> SampleRow(string sampleId, int accessRight) => new Dictionary<string, object>
		{
			[SampleMapping.Map[SampleField.Sampno].QueryAlias] = sampleId,
			[SampleMapping.Map[SampleField.DoInv].QueryAlias] = -1,
			["AccessRight"] = accessRight,
			["ISREADONLY"] = 0,
			["CollectionGroupId"] = null,
			["CollectionGroupSampleCreatedOn"] = new DateTime(2021, 5, 1),
			["CollectionGroupSampleSampOrder"] = 3,
			["CollectionGroupOwnerId"] = null,
			["SIFLDNAME"] = null
		};

		/// <summary>
		/// Builds one row holding a sample, an analysis code and one result line. Several rows with
		/// the same sample and code make one analysis with several results. The analyte follows the
		/// line number, so line "1" gives "pH1".
		/// </summary>
		private static Dictionary<string, object> ResultRow(string sampleId, string analysisCode, string line, string result, string secondary) => new Dictionary<string, object>
		{
			[AnalysisMapping.Map[AnalysisField.Sampno].QueryAlias] = sampleId,
			[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias] = analysisCode,
			["ANALYSISISREADONLY"] = "1",
			["SASIFLDNAME"] = null,
			[ResultMapping.Map[ResultField.RltNum].QueryAlias] = line,
			[ResultMapping.Map[ResultField.ResultPart].QueryAlias] = "MEAN_AVG",
			[ResultMapping.Map[ResultField.Analyte].QueryAlias] = "pH" + line,
			[ResultMapping.Map[ResultField.Result].QueryAlias] = result,
			[ResultMapping.Map[ResultField.SecondaryResult].QueryAlias] = secondary
		};

		[Fact]
		public void QueryRowsBecomeSyncModelsThatReadBackByWebName()
		{
			// The access rights 1, 2 and 0 decide which samples survive, as the comment below
			// explains.
			var samples = new[] { SampleRow("S1", 1), SampleRow("S2", 2), SampleRow("S3", 0) };
			var analyses = new[] { ResultRow("S1", "PH", "1", "7.1", "7.0"), ResultRow("S1", "PH", "2", "6.9", null), ResultRow("S2", "PH", "1", "5", null) }
				.Select(r => (IDictionary<string, object>)r).ToList();
			// S2 has access right 2 and no analysis group of its own: it is left out. S3 may be
			// edited, so it stays without analyses.
			analyses.RemoveAll(r => (string)r["analysis_sampno"] == "S2");

			// The empty field list means no user fields are added to the models.
			var models = samples.ToSampleSyncModel(analyses, Enumerable.Empty<FieldModel>()).ToList();

			Assert.Equal(new[] { "S1", "S3" }, models.Select(m => m.GetSampleId()));
			var s1 = models[0];
			// The -1 stored in the row reads back as true, and the field is addressed by its web
			// name doInv rather than by its query alias.
			Assert.Equal(true, s1.SampleFields["doInv"]);
			// ISREADONLY 0 gives a writable sample, while ANALYSISISREADONLY given as the string
			// "1" still gives a read-only analysis.
			Assert.False(s1.IsReadonly);
			Assert.Equal(3, s1.CollectionGroupSampleSampOrder);
			var analysis = Assert.Single(s1.Analyses);
			Assert.Equal("PH", analysis.GetAnalysisId());
			Assert.True(analysis.IsReadonly);
			Assert.Equal(new[] { "7.1", "6.9" }, analysis.Results.Select(r => r.GetResult()));
			Assert.Equal("7.0", analysis.Results.First().GetSecondaryResult());
			Assert.Equal("pH1", analysis.Results.First().GetAnalyte());
			Assert.Empty(models[1].Analyses);
		}

		[Fact]
		public void AnalysisRowsAreGroupedBySampleThenByAnalysis()
		{
			// Three rows cover two samples. S1 has PH and TSS and S2 has PH, so the result has
			// keys S1 and S2, holding two analyses and one.
			var rows = new IDictionary<string, object>[] { ResultRow("S1", "PH", "1", "7", null), ResultRow("S1", "TSS", "1", "12", null), ResultRow("S2", "PH", "1", "6", null) };

			var bySample = rows.ToAnalysisSyncModel();

			Assert.Equal(new[] { "PH", "TSS" }, bySample["S1"].Select(a => a.GetAnalysisId()));
			Assert.Equal("6", bySample["S2"].Single().Results.Single().GetResult());
		}

		[Fact]
		public void AnEmptyBooleanColumnOfAnAnalysisReadsAsFalse()
		{
			var row = ResultRow("S1", "PH", "1", "7", null);
			// Nulls the Qbatched column to show that a null boolean value is read as false rather
			// than null.
			row[AnalysisMapping.Map[AnalysisField.Qbatched].QueryAlias] = null;

			var analysis = new IDictionary<string, object>[] { row }.ToAnalysisSyncModel()["S1"].Single();

			Assert.Equal(false, analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Qbatched][FieldMapType.WebName]]);
		}

		[Fact]
		public void SystemManagerOptionsAreTypedAndClampedToTheirBounds()
		{
			// Fills the option's typed value slots. SYSFIELDTYPE decides which slot ToValue reads:
			// IL reads the number, IB the flag and IT the text.
			SysmgrOptModel Option(string type, int number = 0, bool flag = false, string text = null) =>
				new SysmgrOptModel { SYSFIELDTYPE = type, SYSMGRLVAL = number, SYSMGRBVAL = flag, SYSMGRVAL = text };

			// numPanelDaysDefault is clamped, so 40 drops to 25 and 0 rises to 1. DueHours takes
			// 40 unchanged.
			Assert.Equal(25, Option("IL", 40).ToValue(SettingsType.numPanelDaysDefault));
			Assert.Equal(1, Option("IL", 0).ToValue(SettingsType.numPanelDaysDefault));
			Assert.Equal(40, Option("IL", 40).ToValue(SettingsType.DueHours));
			Assert.Equal(true, Option("IB", flag: true).ToValue());
			Assert.Equal("x", Option("IT", text: "x").ToValue());
			// A missing option falls back per setting: numMaxPopUpCalendarDays gives 48 and
			// DueHours gives null.
			Assert.Equal(48, ((SysmgrOptModel)null).ToValue(SettingsType.numMaxPopUpCalendarDays));
			Assert.Null(((SysmgrOptModel)null).ToValue(SettingsType.DueHours));
			// An unknown field type code throws instead of returning a value.
			Assert.Throws<ArgumentOutOfRangeException>(() => Option("XX").ToValue());
		}

		[Fact]
		public void UserFieldsWithoutAValueTakeTheTypeOfTheirColumn()
		{
			// AppropriateJointType maps a database column type name to a .NET type name. Anything
			// unmatched, including null, gives System.String.
			Assert.Equal("System.DateTime", AnalysisConverter.AppropriateJointType("datetime"));
			Assert.Equal("System.Double", AnalysisConverter.AppropriateJointType("float"));
			Assert.Equal("System.Boolean", AnalysisConverter.AppropriateJointType("bit"));
			Assert.Equal("System.String", AnalysisConverter.AppropriateJointType("nvarchar"));
			Assert.Equal("System.String", AnalysisConverter.AppropriateJointType(null));
		}
	}
}
