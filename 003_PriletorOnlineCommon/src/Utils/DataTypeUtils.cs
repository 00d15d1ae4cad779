/*
 * Maps a column type name to a zero-like default of the matching .NET type. Names are compared
 * exactly and case-sensitively, and unknown or null names give null.
 */
namespace Priletor.Online.Common.Utils
{
	public class DataTypeUtils
	{
		public static object GetDefaultValue(string type)
		{
			switch (type)
			{
				case "varchar":
				case "nvarchar":
				case "varchar2":
				case "nvarchar2":
				case "text":
					return "";
				case "date":
				case "datetime":
					return ConfigurationConstants.LegacyDefaultDate;
				case "number":
				case "int":
					return 0;
				case "smallint":
					return (short)0;
				case "real":
				case "float":
					return 0f;
				default:
					break;
			}

			return null;
		}
	}
}
