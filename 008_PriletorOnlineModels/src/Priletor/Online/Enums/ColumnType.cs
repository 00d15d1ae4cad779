/*
 * Database column types, each tagged with a lower-case Title, plus an untagged Undefined.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum ColumnType
    {
        /// <summary>
        /// Set to 0 explicitly, so default(ColumnType) is Undefined and the members after it count
        /// up from 1, ending at Image = 15.
        /// </summary>
        Undefined = 0,

        [Title("varchar")]
        Varchar,

        [Title("nvarchar")]
        NVarchar,

        [Title("varchar2")]
        Varchar2,

        [Title("nvarchar2")]
        NVarchar2,

        [Title("date")]
        Date,

        [Title("datetime")]
        Datetime,

        [Title("number")]
        Number,

        [Title("int")]
        Int,
        
        [Title("smallint")]
        Smallint,

        [Title("real")]
        Real,

        [Title("float")]
        Float,

        [Title("text")]
        Text,
        [Title("bit")]
        Bit,
        [Title("char")]
        Char,
        [Title("image")]
        Image
    }
}
