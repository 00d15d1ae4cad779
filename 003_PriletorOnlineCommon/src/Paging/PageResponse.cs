/*
 * Wraps one fetched page and hides the look-ahead row that a PageRequest may add. _limit holds the
 * inflated Take. When forecasting and the fetched rows reach that limit, Count and PageItems drop
 * the last row and HasNextPage is true.
 */
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.Common.Paging
{
	public class PageResponse<T> where T : class
	{
		private bool _forecastNextPage;
		private int _limit;
		private IEnumerable<T> _pageItems = new List<T>();

		public PageResponse(PageRequest request)
		{
			Offset = request.Skip;
			_limit = request.Take;
			_forecastNextPage = request.ForecastNextPage;
		}

		public PageResponse(int skip, int take, bool forecastNextPage = false)
		{
			Offset = skip;
			_limit = take;
			_forecastNextPage = forecastNextPage;
		}

		public int Limit => _forecastNextPage ? _limit - 1 : _limit;

		public int Offset { get; private set; }

		public int Count
		{
			get
			{
				// Example: a forecasting request with Take 20 gives _limit 21. If 21 rows are
				// fetched, Count is 20 and HasNextPage is true. If 15 rows are fetched, Count is
				// 15 and HasNextPage is false.
				return _forecastNextPage && _pageItems.Count() == _limit
					? _pageItems.Count() - 1
					: _pageItems.Count();
			}
		}

		public int TotalCount { get; set; }

		public IEnumerable<T> PageItems
		{
			get
			{
				return _forecastNextPage && _pageItems.Count() == _limit ? _pageItems.Take(_limit - 1) : _pageItems;
			}
			set
			{
				_pageItems = value;
			}
		}

		public bool? HasNextPage => _forecastNextPage ? (bool?)(_pageItems.Count() == _limit) : null;
	}
}
