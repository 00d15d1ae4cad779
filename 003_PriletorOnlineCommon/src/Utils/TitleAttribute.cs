/*
 * Attaches up to three display titles to a field. Unspecified second and third titles become empty
 * strings, which EnumExtensions returns as they are instead of falling back to the member name.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TitleAttribute : Attribute
	{
		public TitleAttribute(string title, string title2, string title3)
		{
			Title = title;
			Title2 = title2;
			Title3 = title3;
		}

		public TitleAttribute(string title,string title2 )
			: this(title, title2, string.Empty)
		{
		}

		public TitleAttribute(string title)
			: this(title, string.Empty, string.Empty)
		{
		}

		public string Title { get; private set; }
		public string Title2 { get; private set; }
		public string Title3 { get; private set; }
	}
}
