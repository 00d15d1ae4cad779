/*
 * Ten spec fields, numbered from 0 in the order written. Each title is the member name in
 * capitals.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
	public enum ResultSpecsFields
	{
		[Title("OBJECTTYPE")]
		ObjectType,
		[Title("OBJECTID")]
		ObjectId,
		[Title("SPECNAME")]
		SpecName,
		[Title("ANALYSISCODE")]
		AnalysisCode,
		[Title("ANALYTENAME")]
		AnalyteName,
		[Title("RESULTPART")]
		ResultPart,
		[Title("NUMVALUE1")]
		NumValue1,
		[Title("NUMVALUE2")]
		NumValue2,
		[Title("TEXTVALUE")]
		TextValue,
		[Title("HSEC")]
		Hsec
	}
}
