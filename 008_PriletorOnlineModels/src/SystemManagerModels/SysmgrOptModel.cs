using System;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models.SystemManagerModels
{
    /// <summary>
    /// SYSMGROPT Database Model
    /// </summary>
    public class SysmgrOptModel
    {
        /// <summary>
        /// Option name
        /// </summary>
        public string SYSMGROPT { get; set; }

        /// <summary>
        /// Option value
        /// </summary>
        public string SYSMGRVAL { get; set; }

        /// <summary>
        /// Option value if it's Large Int32
        /// </summary>
        public int SYSMGRLVAL { get; set; }

        /// <summary>
        /// Option value if it's Boolean
        /// </summary>
        public bool SYSMGRBVAL { get; set; }

        /// <summary>
        /// Option field type
        /// </summary>
        public string SYSFIELDTYPE { get; set; }

        /// <summary>
        /// Declared nullable but never returns null: an unparsable or null SYSFIELDTYPE gives
        /// default(SysFieldTypeEnum).
        /// </summary>
        public SysFieldTypeEnum? FieldType
        {
            get
            {
               // Parsing is case-sensitive; for example, a value that differs only in case falls
               // back to the default.
               return Enum.TryParse(SYSFIELDTYPE, out SysFieldTypeEnum f) ? f : default(SysFieldTypeEnum);
            }
        }
    }
}
