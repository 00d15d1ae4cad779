/*
 * Implements INameResolver by upper-casing table and column names and dropping any supplied
 * schema; tableName never affects the result.
 */
namespace Priletor.Online.DataAccess.Entities
{
    public class OracleNameResolver: INameResolver
    {
        public string ResolveTableName(string name)
        {
            // A null name throws NullReferenceException; "orders" becomes "ORDERS".
            return name.ToUpper();
        }

        public string ResolveColumnName(string colunmName, string tableName)
        {
            return colunmName.ToUpper();
        }

        public string ResolveSchema(string schema, string tableName)
        {
            // Every input yields an empty string.
            return "";
        }
    }
}
