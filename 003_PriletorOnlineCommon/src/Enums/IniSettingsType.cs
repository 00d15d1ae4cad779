/*
 * Single-member enum, so RetainWindow takes the default value 0.
 */
namespace Priletor.Online.Common.Enums
{
	public enum IniSettingsType
	{
		RetainWindow
	}
}
