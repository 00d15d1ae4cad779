/*
 * Exercises the result rules on their own. These are violation checks against numeric and text
 * limits, audit differences between replicates, and the typed audit value builders. No database or
 * service is involved: each test calls the extension methods directly on fixed models.
 */
using System;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	public class ResultRulesTests
	{
		/// <summary>
		/// Limits nest as 2 &lt; 5 &lt; 8 &lt; 10, so each band outside the warning range maps to
		/// one violation type, and Target serves text results.
		/// </summary>
		private static readonly ResultSpecificationModel Spec = new ResultSpecificationModel
		{
			LowerSpecification = "2",
			LowerWarning = "5",
			UpperWarning = "8",
			UpperSpecification = "10",
			Target = "Clear"
		};

		[Fact]
		public void SpecificationLimitsWinOverWarningLimits()
		{
			// 1 is under both lower limits and is reported against the specification limit 2, not
			// the warning limit 5; 4 lies between them and gets only the warning.
			Assert.Equal(Tuple.Create(ResultViolationType.LowerSpecViolation, "2"), Spec.ToViolation("1"));
			Assert.Equal(Tuple.Create(ResultViolationType.LowerWarnViolation, "5"), Spec.ToViolation("4"));
			Assert.Equal(Tuple.Create(ResultViolationType.UpperSpecViolation, "10"), Spec.ToViolation("12"));
			Assert.Equal(Tuple.Create(ResultViolationType.UpperWarnViolation, "8"), Spec.ToViolation("9"));
			// A leading-dot number is read as 0.5, below the limit 2.
			Assert.Equal(Tuple.Create(ResultViolationType.LowerSpecViolation, "2"), Spec.ToViolation(".5"));
			// 6 lies between the warning limits, giving no violation and no limit.
			Assert.Equal(Tuple.Create(ResultViolationType.NoViolation, (string)null), Spec.ToViolation("6"));
		}

		[Fact]
		public void TextResultsAreMatchedAgainstTheTargetIgnoringCase()
		{
			Assert.Equal(ResultViolationType.NoViolation, Spec.ToViolation("clear").Item1);
			Assert.Equal(Tuple.Create(ResultViolationType.TargetViolation, "Clear"), Spec.ToViolation("cloudy"));
			// A blank result is not judged against the target.
			Assert.Equal(Tuple.Create(ResultViolationType.NoViolation, (string)null), Spec.ToViolation(" "));
			// Called on a null specification, the extension yields no violation instead of
			// throwing.
			Assert.Equal(ResultViolationType.NoViolation, ((ResultSpecificationModel)null).ToViolation("cloudy").Item1);
		}

		[Fact]
		public void ReplicateChangesAreAuditedWithTheirDataTypes()
		{
			var origin = new ReplicateModel { SequenceNumber = "1", Result = "7", DilutionFactor = 1, Date = new DateTime(2020, 1, 1) };
			var edited = new ReplicateModel { SequenceNumber = "1", Result = "8", DilutionFactor = 2, Date = origin.Date };
			var configuration = new ReplicateDataModel { SampleId = "S1", AnalysisCode = "PH", Analyte = "pH" };

			// Only Result (7 to 8) and DilutionFactor (1 to 2) differ, so exactly two entries come
			// back in that order; the equal Date yields none.
			var entries = edited.GetDifference(origin, configuration, "typo", 2);

			Assert.Collection(entries,
				result =>
				{
					Assert.Equal("Result", result.ChangedItem);
					Assert.Equal("STRING", result.PropertyDataType);
					Assert.Equal("8", result.NewValueText);
					// The object id joins sample, analysis, analyte and sequence number with
					// pipes; without an analyte that part is dropped, as the next test shows.
					Assert.Equal("S1|PH|pH|1", result.ObjectId);
					Assert.Equal("Attended", result.AuditType);
				},
				dilution =>
				{
					Assert.Equal("Dilution Factor", dilution.ChangedItem);
					Assert.Equal("FLOAT", dilution.PropertyDataType);
					Assert.Equal(2d, dilution.NewValueNumber);
				});
		}

		[Fact]
		public void ReplicatesWithoutAnAnalyteAreAuditedUnderTheirAnalysis()
		{
			var origin = new ReplicateModel { SequenceNumber = "1", Result = "7" };
			var edited = new ReplicateModel { SequenceNumber = "1", Result = "8" };
			var configuration = new ReplicateDataModel { SampleId = "S1", AnalysisCode = "PH" };

			var entry = Assert.Single(edited.GetDifference(origin, configuration, "typo", 2));
			Assert.Equal("S1|PH|1", entry.ObjectId);
		}

		[Fact]
		public void AuditValuesRecordTheirTypeAndIgnoreCaseOnlyChanges()
		{
			var number = new AuditTrailRawModel().AddNumberValues(1f, 2f, "Price");
			// isInt: false switches the recorded type from INT to FLOAT.
			var real = new AuditTrailRawModel().AddNumberValues(0.1f, 0.2f, "Price", isInt: false);
			var text = new AuditTrailRawModel().AddStringValues("abc", "ABC", "Name");
			var longText = new AuditTrailRawModel().AddLongStringValues(null, "note", "Comment");

			Assert.Equal("INT", number.PropertyDataType);
			Assert.Equal("FLOAT", real.PropertyDataType);
			Assert.Equal(0.1, real.OldValueNumber);
			Assert.Equal("TEXT", longText.PropertyDataType);
			// "abc" to "ABC" differs only in case, which counts as no change.
			Assert.False(text.HasChanges());
			Assert.True(longText.HasChanges());
			Assert.True(longText.IsOldEmpty());
			// On a null model the builder returns null instead of creating one.
			Assert.Null(((AuditTrailRawModel)null).AddDateValues(null, DateTime.Now, "Date"));
		}
	}
}
