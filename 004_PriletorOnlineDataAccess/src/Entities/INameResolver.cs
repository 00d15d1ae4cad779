/*
 * Maps names onto database names: a table name by itself, a column name within a given table, and
 * a schema given together with its table name.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Common.DBConnection;
using FieldModel = Priletor.Online.Models.PageModels.FieldModel;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Common.Paging;

namespace Priletor.Online.DataAccess.Entities
{
    public interface INameResolver
    {
        string ResolveTableName(string name);
        /// <summary>
        /// The table name is passed in as context for resolving the column.
        /// </summary>
        string ResolveColumnName(string colunmName, string tableName);
        string ResolveSchema(string schema, string tableName);
    }
}
