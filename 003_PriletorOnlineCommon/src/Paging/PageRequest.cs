/*
 * Describes one page of a query: offset, page size, sort and fullness. When IncludeTotal is off,
 * Take reports one extra row so that the response can tell whether a next page exists.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.Paging
{
	public class PageRequest
	{
		private int _take;

		public int Take
		{
			// Example: Take set to 20 without IncludeTotal returns 21.
			get => ForecastNextPage ? _take + 1 : _take;
			set => _take = value;
		}

		public int Skip { get; set; }

		public string SortField { get; set; }

		public SortOrder SortOrder { get; set; }

		public bool IncludeTotal { get; set; }

		public Fullness Fullness { get; set; }

		public bool ForecastNextPage => !IncludeTotal;
	}

	public class PageRequest<T> : PageRequest where T : class
	{
		public T Filter { get; set; }
	}

	public class PageRequest<TFilter, TSort> : PageRequest<TFilter> where TFilter : class where TSort : struct
	{
		public new TSort? SortField { get; set; }
	}
}
