/*
 * Stateless static calculator operations on decimal values, taking one or two arguments. Negation,
 * basic arithmetic, ABS, MAX and MIN stay in decimal. Roots, logarithms, exponentials, powers and
 * trigonometry convert to double with invariant culture and back, so their results carry only
 * double precision.
 */
namespace LWCalculationEngine
{
    using System;
    using System.Linq;
    using System.Globalization;
    /// <summary>
    /// A very basic implementation of Calculator class
    /// </summary>
    public static class CMath
    {
        #region One-parameter operations
        public static decimal NEGATION(decimal x)
        {
            return -x; 
        }

        /// <summary>
        /// Floors before converting, so -2.5 gives -3 rather than -2. A floored value outside the
        /// int range throws OverflowException.
        /// </summary>
        public static int INT(decimal x)
        {
            return (Convert.ToInt32((Math.Floor(x)),CultureInfo.InvariantCulture    ));
        }


        public static decimal ABS(decimal x)
        {
            return Math.Abs(x);
        }

        /// <summary>
        /// Negative input makes Math.Sqrt return NaN, which the conversion back to decimal rejects
        /// with OverflowException. Infinities from LOG or LN of zero, and EXP results beyond the
        /// decimal range, fail the same way.
        /// </summary>
        public static decimal SQR(decimal x)
        {
            return Convert.ToDecimal((Math.Sqrt(Convert.ToDouble(x, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        public static decimal LOG(decimal x)
        {
            return Convert.ToDecimal((Math.Log10(Convert.ToDouble(x, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        public static decimal LN(decimal x)
        {
            return Convert.ToDecimal((Math.Log(Convert.ToDouble(x,CultureInfo.InvariantCulture))),CultureInfo.InvariantCulture);
        }

        public static decimal EXP(decimal x)
        {
            return Convert.ToDecimal((Math.Exp(Convert.ToDouble(x, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// SIN, COS and TAN take their argument in radians.
        /// </summary>
        public static decimal SIN(decimal x)
        {
            return Convert.ToDecimal((Math.Sin(Convert.ToDouble(x, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        public static decimal COS(decimal x)
        {
            return Convert.ToDecimal((Math.Cos(Convert.ToDouble(x, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        public static decimal TAN(decimal x)
        {
            return Convert.ToDecimal((Math.Tan(Convert.ToDouble(x, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns an angle in radians between -π/2 and π/2.
        /// </summary>
        public static decimal ATN(decimal x)
        {
            return Convert.ToDecimal((Math.Atan(Convert.ToDouble(x, CultureInfo.InvariantCulture))),CultureInfo.InvariantCulture);
        }

        #endregion

        #region Two-parameters operations
        /// <summary>
        /// ADD, SUB and MULT throw OverflowException when the result exceeds the decimal range.
        /// </summary>
        public static decimal ADD(decimal x1, decimal x2)
        {
           return x1 + x2;
        }
        
        public static decimal SUB(decimal x1, decimal x2)
        {
           return x1 - x2; 
        }
        
        public static decimal MULT(decimal x1, decimal x2)
        {
           return x1 * x2; 
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException.
        /// </summary>
        public static decimal DIV(decimal x1, decimal x2)
        {
           return x1 / x2; 
        }

        /// <summary>
        /// A negative base with a fractional exponent, for example -8 raised to 0.5, gives NaN and
        /// so throws OverflowException.
        /// </summary>
        public static decimal RAISE_TO_POWER(decimal x1, decimal x2)
        {
            return Convert.ToDecimal((Math.Pow(Convert.ToDouble(x1, CultureInfo.InvariantCulture), Convert.ToDouble(x2, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
        }

        public static decimal MAX(decimal x1, decimal x2)
        {
            return Math.Max(x1, x2);
        }
        public static decimal MIN(decimal x1, decimal x2)
        {
            return Math.Min(x1, x2);
        }

        #endregion

    }
}
