/*
 * Pairs a substring with a sequence of strings; neither one is required or checked.
 */
using System.Collections.Generic;

namespace Priletor.Online.Common.Utils
{
	public class SubstringOrArrayFilter
	{
		public string Substring { get; set; }
		public IEnumerable<string> Array { get; set; }
	}
}
