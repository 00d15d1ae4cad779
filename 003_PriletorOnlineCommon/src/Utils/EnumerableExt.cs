/*
 * Lazily splits a list into consecutive sublists of at most nSize items. YieldEmpty returns an
 * empty sequence whatever its argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Priletor.Online.Common.Utils
{
	public static class EnumerableExt
	{
		public static IEnumerable<List<T>> SplitList<T>(this List<T> list, int nSize)
		{
			for (int i = 0; i < list.Count; i += nSize)
			{
				yield return list.GetRange(i, Math.Min(nSize, list.Count - i));
			}
		}

		public static IEnumerable<T> YieldEmpty<T>(this T item)
		{
			yield break;
		}
	}
}
