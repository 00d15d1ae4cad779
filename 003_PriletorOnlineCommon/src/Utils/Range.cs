/*
 * Holds a From and To pair of any type with no ordering check.
 */
namespace Priletor.Online.Common.Utils
{
	public class Range<T>
	{
		public T From { get; set; }
		public T To { get; set; }
	}
}
