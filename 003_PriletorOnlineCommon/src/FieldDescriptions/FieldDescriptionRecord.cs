/*
 * Describes one field's validation rules, set only through its constructors. Each constructor sets
 * IsNullable and a Type, plus the extra rule its form carries: string length and character-set
 * check, a small-int flag, or an integer range.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.FieldDescriptions
{
    public class FieldDescriptionRecord
    {
        public FieldDescriptionRecord(bool isNullable, FieldType type)
        {
            IsNullable = isNullable;
            Type = type;
        }

        public FieldDescriptionRecord(bool isNullable, int? length, bool checkCharSet)
        {
            IsNullable = isNullable;
            Type = FieldType.String;
            Length = length;
            CheckCharSet = checkCharSet;
        }

        public FieldDescriptionRecord(bool isNullable, bool isSmallInt)
        {
            IsNullable = isNullable;
            Type = FieldType.Int;
            IsSmallInt = isSmallInt;
        }

        /// <summary>
        /// Takes the maximum before the minimum, so new FieldDescriptionRecord(true, 100, 1) stores
        /// From 1 and To 100; swapping the two arguments reverses the range.
        /// </summary>
        public FieldDescriptionRecord(bool isNullable, int maxIntVal, int minIntVal)
        {
            IsNullable = isNullable;
            Type = FieldType.Int;
            IntRange = new Range<int>
            {
                From = minIntVal,
                To = maxIntVal
            };
        }

        /// <summary>
        /// The form the sample and result tables use: a Type gives a typed field, otherwise a
        /// String whose IsText asks for the character-set check; StringMaxLength may be left out.
        /// </summary>
        public FieldDescriptionRecord(bool IsNullable, int? StringMaxLength = null, bool IsText = false, FieldType Type = FieldType.String)
        {
            // this. is needed because these parameters share the property names; without it both
            // lines would assign a parameter to itself.
            this.IsNullable = IsNullable;
            this.Type = Type;
            Length = StringMaxLength;
            CheckCharSet = IsText;
        }

        public bool IsNullable { get; private set; }

        public FieldType Type { get; private set; }

        public int? Length { get; private set; }

        public bool CheckCharSet { get; private set; }

        public bool IsSmallInt { get; private set; }

        public Range<int> IntRange { get; private set; }
    }
}
