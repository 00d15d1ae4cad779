using System.Collections.Generic;

namespace LWDocDataProvider
{
    /// <summary>
    /// The embedded queries of a data model definition, in the order they were added.
    /// </summary>
    public class DMEmbeddedSQLs : List<DMEmbeddedSQL>
    {
        public void Add(string queryName, string queryStatement, bool isExternalData, string externalConnectStr)
        {
            DMEmbeddedSQL embeddedSQL = new DMEmbeddedSQL();
            embeddedSQL.QueryName = queryName;
            embeddedSQL.QueryStatement = queryStatement;
            embeddedSQL.IsExternalData = isExternalData;
            embeddedSQL.ExternalConnectStr = externalConnectStr;
            Add(embeddedSQL);
        }
    }
}
