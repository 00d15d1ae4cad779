/*
 * Implements INameResolver as an identity mapping: table, column and schema names come back
 * exactly as passed in.
 */
namespace Priletor.Online.DataAccess.Entities
{
    public class MsSqlNameResolver: INameResolver
    {
        public string ResolveTableName(string name)
        {
            return name;
        }

        public string ResolveColumnName(string colunmName, string tableName)
        {
            return colunmName;
        }

        /// <summary>
        /// The tableName argument is unused; the schema is returned as given, null included.
        /// </summary>
        public string ResolveSchema(string schema, string tableName)
        {
            return schema;
        }
    }
}
