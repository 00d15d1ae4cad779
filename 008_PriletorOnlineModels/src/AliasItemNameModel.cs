using System;

namespace Priletor.Online.Models
{
    public class AliasItemNameModel
    {
        public string FieldName { get; set; }

        /// <summary>
        /// Derived from DisplayName alone, so setting DisplayName to null marks the item unparsed.
        /// </summary>
        public bool IsParsed => DisplayName != null;

        public String DisplayName { get; set; }

        public bool IsDesktopFieldName { get; set; }

        public AliasItemNameModel() { }

        /// <summary>
        /// Passing a null display name picks this overload and leaves the item unparsed.
        /// </summary>
        public AliasItemNameModel(string fieldName, string displayName)
        {
            FieldName = fieldName;
            DisplayName = displayName;
        }

        ///<summary>
        /// Constructor; by default marks the field as parsed, using the field name as its display name
        ///</summary>
        public AliasItemNameModel(string fieldName, bool isParsed = true)
        {
            FieldName = fieldName;
            DisplayName = isParsed ? fieldName: null;
        }
    }
}
