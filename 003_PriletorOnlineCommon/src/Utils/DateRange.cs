/*
 * Holds a start and end date pair with no check on their order.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	public class DateRange
	{
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}
}
