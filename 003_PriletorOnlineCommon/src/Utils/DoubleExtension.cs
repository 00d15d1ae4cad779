/*
 * Compares doubles within an absolute tolerance of one millionth, and rounds to two decimals with
 * exact midpoints going to the even digit.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	public static class DoubleExtension
	{
	    private const double EQUALITY_D = 0.000001;

	    public static bool IsEqual(this double value, double secondValue)
		{
		    return Math.Abs(value - secondValue) < EQUALITY_D;
		}

		public static double RoundTwoDigits(this double value)
		{
			return Math.Round(value, 2, MidpointRounding.ToEven);
		}

	}
}
