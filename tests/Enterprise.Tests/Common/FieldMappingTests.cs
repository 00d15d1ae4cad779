/*
 * Checks FieldMapping lookups over SampleMapping.Map, from a name to its enum member and from a
 * member to a name of another type. An unknown name or a null member gives null.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class FieldMappingTests
	{
		[Fact]
		public void SampleMapLooksUpBothWays()
		{
			// WebName is the source side and ColumnName the target, so a web name looks up its
			// member and a member looks up its column name.
			var mapping = new FieldMapping<SampleField>(FieldMapType.WebName, FieldMapType.ColumnName, SampleMapping.Map);

			Assert.Equal(SampleField.Collected, mapping["collectedDate"]);
			Assert.Equal("COLDATE", mapping[SampleField.Collected]);
			Assert.Null(mapping["noSuchField"]);
			Assert.Null(mapping[(SampleField?)null]);
		}

		[Fact]
		public void OverrideNamesReplaceTheSourceNameOnlyForTheReverseLookup()
		{
			// With DetailsMap as overrides, the reverse lookup accepts the override name
			// "collected" and no longer accepts the web name "collectedDate". The lookup from
			// member to column still gives COLDATE.
			var mapping = new FieldMapping<SampleField>(SampleMapping.DetailsMap, FieldMapType.WebName, FieldMapType.ColumnName, SampleMapping.Map);

			Assert.Equal(SampleField.Collected, mapping["collected"]);
			Assert.Null(mapping["collectedDate"]);
			Assert.Equal("COLDATE", mapping[SampleField.Collected]);
		}
	}
}
