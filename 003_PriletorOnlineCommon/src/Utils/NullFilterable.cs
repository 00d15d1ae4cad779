/*
 * Wraps a reference together with an explicit null flag. The implicit conversions set the flag
 * from the value, and unwrap a null wrapper to null.
 */
namespace Priletor.Online.Common.Utils
{
	public class NullFilterable<T> where T : class
	{
		public bool IsNull { get; set; }
		public T Value { get; set; }

		public static implicit operator NullFilterable<T>(T value)
		{
			return new NullFilterable<T>() { Value = value, IsNull = (value == null) };
		}

		public static implicit operator T(NullFilterable<T> instant)
		{
			return instant?.Value;
		}
	}
}
