/*
 * Formats the low three bytes of a packed ARGB integer as #RRGGBB hex and drops alpha.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	public static class ColorExtensions
	{
		public static string ToRgb(this int argb)
		{
			var r = (argb >> 16) & 0xff;
			var g = (argb >> 8) & 0xff;
			var b = argb & 0xff;
			return String.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);
		}
	}
}
