/*
 * String helpers for character-set checks, analysis-code classification, casing, truncation,
 * lenient JSON parsing, number and date parsing, and fixed-length chunking. Most of them return
 * null or an empty result for null input rather than throwing; the character-set checks throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Priletor.Online.Common.Enums;
using Newtonsoft.Json;

namespace Priletor.Online.Common.Utils
{
	public static class StringExtensions
	{
		public static bool CheckCharSet(this string value, CharSetType charSetType)
		{
			return charSetType == CharSetType.ASCII ? value.IsASCII() : value.IsValidISO();
		}

		public static bool IsASCII(this string value)
		{
			// UTF-8 uses one byte per char only for code points below 128, so equal counts mean
			// every char is ASCII.
			return Encoding.UTF8.GetByteCount(value) == value.Length;
		}

		public static bool IsValidISO(this string input)
		{
			// The Latin-1 encoder replaces unmappable chars with ?, so the round trip differs
			// exactly when some char lies outside Latin-1.
			var iso = Encoding.GetEncoding("ISO-8859-1");

			var isoBytes = iso.GetBytes(input);
			return string.Equals(input, iso.GetString(isoBytes));
		}

		public static AnalysisType ToAnalysisType(this string analysisCode)
		{
			// Classifies the code by its first char; empty, null or unknown prefixes fall back to
			// SingleAnalysis.
			switch (string.IsNullOrEmpty(analysisCode) ? (char?)null : analysisCode[0])
			{
				case '"':
					return AnalysisType.SingleAnalysis;

				case '#':
					return AnalysisType.Groups;

				case '$':
					return AnalysisType.MultiComponent;

				case '@':
					return AnalysisType.BottleContainer;

				case '!':
					return AnalysisType.Narrative;

				default:
					return AnalysisType.SingleAnalysis;
			}
		}

		public static string FirstLetterToUpper(this string str)
		{
			if (str == null)
			{
				return null;
			}

			if (str.Length > 1)
			{
				return char.ToUpper(str[0]) + str.Substring(1);
			}

			return str.ToUpper();
		}

		public static string FirstLetterToLower(this string str)
		{
			if (str == null)
			{
				return null;
			}

			if (str.Length > 1)
			{
				return char.ToLower(str[0]) + str.Substring(1);
			}

			return str.ToLower();
		}

		public static string Left(this string value, int maxLength)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// A negative maxLength is taken as its absolute value, so Left(-3) keeps three chars.
			maxLength = Math.Abs(maxLength);
			return value.Length <= maxLength ? value : value.Substring(0, maxLength);
		}

		public static bool TryParseJson<T>(this string json, out T result) where T : new()
		{
			result = default(T);

			if (string.IsNullOrWhiteSpace(json))
			{
				return false;
			}

			// Only the serializer's error handler clears success. Handled errors let
			// deserialization continue, so result may be partly filled even when false is
			// returned.
			bool success = true;

			if (success)
			{
				var settings = new JsonSerializerSettings
				{
					Error = (s, a) =>
							{
								success = false;
								a.ErrorContext.Handled = true;
							}
				};

				result = JsonConvert.DeserializeObject<T>(json, settings);
			}

			return success;
		}

		/// <summary>
		/// Parsing follows the current culture's formats and returns null for null or unparsable
		/// text.
		/// </summary>
		public static DateTime? ToNullableDateTime(this string date)
		{
			DateTime result;
			return date != null && DateTime.TryParse(date, out result) ? result : new DateTime?();
		}

		public static double? ToNullableDouble(this string number)
		{
			double result;
			return number != null && double.TryParse(number, out result) ? result : new double?();
		}

		public static IEnumerable<string> SplitBy(this string str, int chunkLength)
		{
			if (chunkLength < 1)
			{
				throw new ArgumentException("Invalid chunk length.");
			}

			if (String.IsNullOrEmpty(str))
			{
				return new string[] { };
			}

			List<string> chunks = new List<string>();
			for (int i = 0; i < str.Length; i += chunkLength)
			{
				// The last chunk is shortened to whatever remains; for example, "abcdefg" split by
				// 3 gives abc, def and g.
				if (chunkLength + i > str.Length)
				{
					chunkLength = str.Length - i;
				}

				chunks.Add(str.Substring(i, chunkLength));
			}
			return chunks;
		}
	}
}
