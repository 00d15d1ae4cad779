/*
 * Four levels, numbered 0 to 3 in the order written.
 */
namespace Priletor.Online.Common.Enums
{
	public enum Fullness
	{
		Base,
		IdName,
		Full,
		TotalOnly
	}
}
