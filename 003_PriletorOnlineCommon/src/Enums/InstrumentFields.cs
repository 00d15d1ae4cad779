/*
 * Twelve instrument field names, numbered 0 to 11 in the order written, with no attributes.
 */
namespace Priletor.Online.Common.Enums
{
	public enum InstrumentFields
	{
		Code,
		Name,
		Status,
		Manufactor,
		Installed,
		SerialNumber,
		Hsec,
		Location,
		Program,
		Type,
		SoftwareVersion,
		UseSchumaker
	}
}
