/*
 * Checks CMath's decimal formula functions, and that a zero divisor or a negative square root
 * throws instead of returning a number.
 */
using System;
using LWCalculationEngine;
using Xunit;

namespace Enterprise.Tests.Engines
{
	public class CMathTests
	{
		[Fact]
		public void FormulaFunctionsComputeOnDecimals()
		{
			Assert.Equal(2.5m, CMath.DIV(10m, 4m));
			// INT rounds down: -2.5 gives -3, not -2.
			Assert.Equal(-3, CMath.INT(-2.5m));
			Assert.Equal(3m, CMath.SQR(9m));
			Assert.Equal(8m, CMath.RAISE_TO_POWER(2m, 3m));
		}

		[Fact]
		public void UndefinedResultsThrowInsteadOfGivingANumber()
		{
			Assert.Throws<DivideByZeroException>(() => CMath.DIV(1m, 0m));
			Assert.Throws<OverflowException>(() => CMath.SQR(-1m));
		}
	}
}
