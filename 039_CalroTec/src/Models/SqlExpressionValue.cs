/*
 * Wraps a raw SQL expression string, with builders that emit the Oracle or SQL Server form where
 * the two differ.
 */
namespace CalroTec.Models
{
    internal class SqlExpressionValue
    {
        public SqlExpressionValue(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public static SqlExpressionValue GetNow(bool isOracle)
        {
            // SQL Server requires the schema prefix when calling a scalar function, hence dbo.
            return isOracle ?
                new SqlExpressionValue("GETLOCALDATE()") :
                new SqlExpressionValue("dbo.GETLOCALDATE()");
        }

        public static SqlExpressionValue IsNull(bool isOracle, string fieldName, string result)
        {
            // Arguments are inserted as given: IsNull(true, "QTY", "0") gives NVL(QTY,0), and
            // false gives ISNULL(QTY,0).
            return isOracle ?
                new SqlExpressionValue($"NVL({fieldName},{result})") :
                new SqlExpressionValue($"ISNULL({fieldName},{result})");
        }

        public static SqlExpressionValue Case(string condition, string trueVal, string falseVal)
        {
            return new SqlExpressionValue($"CASE WHEN {condition} THEN {trueVal} ELSE {falseVal} END");
        }
    }
}
