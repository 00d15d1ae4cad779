/*
 * Thirty-one result field names in case-insensitive alphabetical order, numbered 0 to 30.
 * Inserting one at its sorted place renumbers every member after it.
 */
namespace Priletor.Online.Common.Enums
{
	public enum ResultField
	{
		Acode,
		Analyst,
		Analyte,
		Checksumversion,
		DilutionFactor,
		EndDate,
		Hsec,
		Mdl,
		Method,
		Ntresult,
		Pql,
		Qualifier,
		RawMdl,
		RawPql,
		RawResult,
		ReplNum,
		Result,
		Resultchecksum,
		ResultModDate,
		ResultModUser,
		ResultPart,
		ResultSource,
		RltNum,
		Sampno,
		SecondaryResult,
		StartDate,
		Unit,
		ViolationDate,
		ViolationType,
		ViolationUser,
		ViolationValue
	}
}
