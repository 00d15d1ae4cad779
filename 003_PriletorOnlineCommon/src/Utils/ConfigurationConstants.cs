/*
 * Shared limits, default dates and names used across the program.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	public static class ConfigurationConstants
	{
		public const int LastViewedObjectsLimit = 15;
		public const int TopViewedObjectsLimit = 15;
		public const int MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE = 1000;
		public const int SYNCHRONIZATION_RANGE_DEFAULT = 7;
		public const int SYNCHRONIZATION_RANGE_MAXIMUM = 30;
		/// <summary>
		/// In DateTimeExtensions.HasDate, any date earlier than this counts as absent.
		/// </summary>
		public static readonly DateTime MinValidDate = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Unlike MinValidDate, its Kind is Unspecified.
		/// </summary>
		public static readonly DateTime MaxValidDate = new DateTime(4000, 01, 01);
		/// <summary>
		/// DateTimeExtensions.Normalize returns this for absent dates, and
		/// DataTypeUtils.GetDefaultValue returns it for date types.
		/// </summary>
		public static readonly DateTime LegacyDefaultDate = new DateTime(1899, 12, 30);
		public static readonly DateTime ReportUserFieldDefaultDate = new DateTime(1900, 01, 01);
		public const string DEAFULT_PICKLIST_NAME = "SAMPNOTCOLREASONS";
		public const int STANDARD_LABELS_COMMENT_LENGTH = 79;
		public const int DEFAULT_ATTACHMENT_MAX_SIZE = 25;
		public const int MAX_ALLOWED_CONTENT_LENGTH = 100;
		/// <summary>
		/// Alternative names for the Latin-1 character set.
		/// </summary>
		public static string[] CHARACTER_SET_LATIN_1_NAMES = { "ISO_8859-1:1987", "ISO_8859-1", "ISO-8859-1", "iso-ir-100", "sISOLatin1", "latin1", "l1", "IBM819", "CP819" };
	}
}
