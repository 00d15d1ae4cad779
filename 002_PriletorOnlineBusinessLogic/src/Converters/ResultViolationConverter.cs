/*
 * Decides whether a single result breaks its specification. The result text is parsed as a float.
 * Numeric results are checked against the four numeric limits, and non-numeric results are
 * compared with the target text. The first rule that fires sets the returned violation kind and
 * limit.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Priletor.Online.Enums;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class ResultViolationConverter
    {
        /// <summary>
        /// Returns the violation kind and the limit it broke, as text; blank results and results
        /// with no specification are NoViolation with a null limit.
        /// </summary>
        public static Tuple<ResultViolationType, string> ToViolation(
            this ResultSpecificationModel specification,
            string result
        )
        {
            if (string.IsNullOrWhiteSpace(result))
            {
                return new Tuple<ResultViolationType, string>(ResultViolationType.NoViolation, null);
            }

            float resultValue;
            bool hasFloatResult = true;

            // Parsing uses the invariant culture and the Float style, so "1.5" and "1e3" are
            // numbers while "1,5" or "n/a" are not.
            if (!float.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out resultValue))
            {
                var regex = new Regex(@"^\.[0-9]+$");
                if (regex.IsMatch(result))
                {
                    result = result.Insert(0, "0");
                    resultValue = float.Parse(result);
                }
                else
                {
                    // A non-numeric result skips every numeric limit and can only fail the target
                    // check below.
                    hasFloatResult = false;
                }
            }

            if (specification != null)
            {
                if (hasFloatResult)
                {
                    // Order matters: specification limits are checked before warning limits, so a
                    // result below both reports LowerSpecViolation. Example: lower spec 2, lower
                    // warning 5, result 1 gives LowerSpecViolation "2". Limits that are blank or
                    // not numeric are skipped.
                    float lowerSpec;
                    if (float.TryParse(specification.LowerSpecification, NumberStyles.Any, CultureInfo.InvariantCulture, out lowerSpec) && resultValue < lowerSpec)
                    {
                        // The limit comes back as the parsed float formatted again with the
                        // current culture, not as the original text, so "2.50" is returned as
                        // "2.5" where the decimal separator is a dot.
                        return new Tuple<ResultViolationType, string>(ResultViolationType.LowerSpecViolation, lowerSpec.ToString());
                    }

                    float lowerWarning;
                    if (float.TryParse(specification.LowerWarning, NumberStyles.Any, CultureInfo.InvariantCulture, out lowerWarning) && resultValue < lowerWarning)
                    {
                        return new Tuple<ResultViolationType, string>(ResultViolationType.LowerWarnViolation, lowerWarning.ToString());
                    }

                    float upperSpec;
                    // Comparisons are strict, so a result equal to a limit breaks nothing; for
                    // example, upper spec 10 and result 10 give NoViolation.
                    if (float.TryParse(specification.UpperSpecification, NumberStyles.Any, CultureInfo.InvariantCulture, out upperSpec) && resultValue > upperSpec)
                    {
                        return new Tuple<ResultViolationType, string>(ResultViolationType.UpperSpecViolation, upperSpec.ToString());
                    }

                    float upperWarning;
                    if (float.TryParse(specification.UpperWarning, NumberStyles.Any, CultureInfo.InvariantCulture, out upperWarning) && resultValue > upperWarning)
                    {
                        return new Tuple<ResultViolationType, string>(ResultViolationType.UpperWarnViolation, upperWarning.ToString());
                    }
                }
                else if (specification.Target != null && result.ToLower() != specification.Target.ToLower())
                {
                    // Reached only for a non-numeric result and a non-null target. The comparison
                    // ignores case, so target "Absent" accepts "absent", but "Present" gives
                    // TargetViolation with "Absent". Numeric results are never compared with
                    // Target.
                    return new Tuple<ResultViolationType, string>(ResultViolationType.TargetViolation, specification.Target);
                }
            }
			
            return new Tuple<ResultViolationType, string>(ResultViolationType.NoViolation, null);
        }
    }
}
