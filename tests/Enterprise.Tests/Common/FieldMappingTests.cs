using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldDescriptions;
using Priletor.Online.Common.FieldMaps;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class FieldMappingTests
	{
		[Fact]
		public void SampleMapLooksUpBothWays()
		{
			var mapping = new FieldMapping<SampleField>(FieldMapType.WebName, FieldMapType.ColumnName, SampleMapping.Map);

			Assert.Equal(SampleField.Collected, mapping["collectedDate"]);
			Assert.Equal("COLDATE", mapping[SampleField.Collected]);
			Assert.Null(mapping["noSuchField"]);
			Assert.Null(mapping[(SampleField?)null]);
		}

		[Fact]
		public void OverrideNamesReplaceTheSourceNameOnlyForTheReverseLookup()
		{
			var mapping = new FieldMapping<SampleField>(SampleMapping.DetailsMap, FieldMapType.WebName, FieldMapType.ColumnName, SampleMapping.Map);

			Assert.Equal(SampleField.Collected, mapping["collected"]);
			Assert.Null(mapping["collectedDate"]);
			Assert.Equal("COLDATE", mapping[SampleField.Collected]);
		}

		[Fact]
		public void ResultAndAnalysisMapsResolveTheirQueryAliases()
		{
			Assert.Equal(ResultField.Acode, new FieldMapping<ResultField>(FieldMapType.QueryAlias, ResultMapping.Map)["result_acode"]);
			Assert.Equal(AnalysisField.Acode, new FieldMapping<AnalysisField>(FieldMapType.QueryAlias, AnalysisMapping.Map)["analysisCode"]);
		}

		[Fact]
		public void DescriptionsGiveTypeLengthAndCharacterSetCheck()
		{
			var sampno = SampleFieldDescription.Description[SampleField.Sampno];
			var narrative = ResultFieldDescription.Description[ResultField.Ntresult];
			var resultNumber = ResultFieldDescription.Description[ResultField.RltNum];
			var hsec = ResultFieldDescription.Description[ResultField.Hsec];

			Assert.False(sampno.IsNullable);
			Assert.Equal(FieldType.String, sampno.Type);
			Assert.Equal(7, sampno.Length);
			Assert.True(sampno.CheckCharSet);
			Assert.False(narrative.CheckCharSet);
			Assert.Null(resultNumber.Length);
			Assert.True(resultNumber.CheckCharSet);
			Assert.Equal(FieldType.Int, hsec.Type);
			Assert.Null(hsec.Length);
		}
	}
}
