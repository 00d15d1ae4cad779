/*
 * Pairs a datamart column's name, data type and optional length with a user field's name, data
 * type, length, table, column and display mode.
 */
namespace Priletor.Online.Models
{
    public class DatamartUserColumnModel
    {
        public string DMColumnName { get; set; }

        public string DMDataType { get; set; }

        public int? DMDataLength { get; set; }

        public string UCFieldName { get; set; }

        public string UCDataType { get; set; }

        public int? UCDataLenght { get; set; }

        public string UCTableName { get; set; }

        public string UCColumnName { get; set; }

        public string UCDisplayMode { get; set; }
    }
}
