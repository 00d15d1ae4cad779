/*
 * True when the object's text parses as a date on or after 1970.
 */
namespace Priletor.Online.Common.Utils
{
	public static class ObjectExtensions
	{
		public static bool IsValidDate(this object date)
		{
			return date != null && date.ToString().ToNullableDateTime().HasDate();
		}
	}
}
