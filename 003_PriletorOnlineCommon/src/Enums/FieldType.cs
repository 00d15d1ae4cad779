/*
 * Value kinds that the FieldDescriptor attributes in these enums assign to fields.
 */
namespace Priletor.Online.Common.Enums
{
	public enum FieldType
	{
		String,
		Int,
		Date,
		Float,
		Bool
	}
}
