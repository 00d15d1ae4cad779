/*
 * Describes a field's nullability, type and length, and whether its characters must pass a
 * character-set check, which defaults to on.
 */
using System;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.Utils
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class FieldDescriptorAttribute : Attribute
	{
		public FieldDescriptorAttribute()
		{
			CheckCharSet = true;
		}

		public bool IsNulable { get; set; }
		public FieldType Type { get; set; }
		public int Length { get; set; }
		public bool CheckCharSet { get; set; }

	}
}
