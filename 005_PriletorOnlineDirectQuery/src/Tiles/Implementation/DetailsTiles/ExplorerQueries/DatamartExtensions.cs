/*
 * Extension methods that left-join user details and QA/QC batch counts onto a query built with
 * QBuilder. The user methods add three joins in a chain. The first is a subquery that keeps one
 * row per INITIALS. The second is CIM_UserExtensions on that row's UNUMBER. The third is
 * CIM_Uploads on the extension's UploadId. They select the state, default photo and upload path
 * under aliases prefixed with the joined field's name. Callers pass the alias of a source already
 * in the builder. On each call they also pass aliases not yet used for the new sources, since one
 * builder can receive several user joins.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Enums;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    public static class DatamartExtensions
    {
        /// <summary>
        /// DISTINCT with FIRST_VALUE over a partition by INITIALS collapses repeated initials into
        /// one row. For two rows with initials AB and UNUMBER 7 and 12, both window values come
        /// from 12, so DISTINCT leaves the single row AB, 12 with that row's state.
        /// </summary>
        private const string UsersQueryWithUniqueInitials = @"
SELECT DISTINCT
    INITIALS,
    FIRST_VALUE(UNUMBER) OVER (PARTITION BY INITIALS ORDER BY UNUMBER DESC) AS UNUMBER,
    FIRST_VALUE(CURRENT_STATE) OVER (PARTITION BY INITIALS ORDER BY UNUMBER DESC) AS CURRENT_STATE
FROM
    USERHEAD
";

        /// <summary>
        /// Each join condition uses the alias added just before it, so the three sources must be
        /// added in this order. The first condition compares joinAliase.userField with the subquery
        /// column named by userIdentifier, INITIALS by default. With userField "X", the columns are
        /// XCurrentState, XPhoto and XLink.
        /// </summary>
        public static void AddUserExtension(this QBuilder builder, string joinAliase, string userField, string userheadAliase, string extensionAliase, string uploadAliase, string userIdentifier = "INITIALS")
        {
            QSource userheadSource = builder.AddSource(QJoin.Left, "(" + UsersQueryWithUniqueInitials + ")", userheadAliase, joinAliase + "." + userField + " = " + userheadAliase + "." + userIdentifier);
            QSource userExtensionSource = builder.AddSource(QJoin.Left, "CIM_UserExtensions", extensionAliase, userheadAliase + ".UNUMBER = " + extensionAliase + ".ID");
            QSource uploadSource = builder.AddSource(QJoin.Left, "CIM_Uploads", uploadAliase, extensionAliase + ".UploadId = " + uploadAliase + ".ID");

            userheadSource.GetField("CURRENT_STATE", userField + "CurrentState").Select();
            userExtensionSource.GetField("DefaultPhoto", userField + "Photo").Select();
            uploadSource.GetField("Path", userField + "Link").Select();
        }

        /// <summary>
        /// Adds the same joins and columns as AddUserExtension, plus the initials as userField +
        /// "Initials". userIdentifier has no default here. It returns the user subquery's source so
        /// the caller can take more fields from it.
        /// </summary>
        public static QSource AddWithInitialsUserExtension(this QBuilder builder, string joinAlias, string userField, string userheadAlias, string extensionAlias, string uploadAlias, string userIdentifier, bool group)
        {
            QSource userheadSource = builder.AddSource(QJoin.Left, "(" + UsersQueryWithUniqueInitials + ")", userheadAlias, joinAlias + "." + userField + " = " + userheadAlias + "." + userIdentifier);
            QSource userExtensionSource = builder.AddSource(QJoin.Left, "CIM_UserExtensions", extensionAlias, userheadAlias + ".UNUMBER = " + extensionAlias + ".ID");
            QSource uploadSource = builder.AddSource(QJoin.Left, "CIM_Uploads", uploadAlias, extensionAlias + ".UploadId = " + uploadAlias + ".ID");

            QField currentState = userheadSource.GetField("CURRENT_STATE", userField + "CurrentState").Select();
            QField photoPath = userExtensionSource.GetField("DefaultPhoto", userField + "Photo").Select();
            QField link = uploadSource.GetField("Path", userField + "Link").Select();
            QField initials = userheadSource.GetField("INITIALS", userField + "Initials").Select();

            // For a grouped outer query the four selected columns are also added to the grouping,
            // so they can stay in its select list.
            if (group)
            {
                currentState.Group();
                photoPath.Group();
                link.Group();
                initials.Group();
            }

            return userheadSource;
        }

        public static void AddQaQcBatchExtension(this QBuilder builder, string joinAliase, string sampleField)
        {
            // Counts the batch rows of each sample that also have a BATHEAD row, giving one row
            // per sample number; a sample in no batch is kept with no count.
            string query = "(SELECT bs.BSAMPNO, COUNT(bs.BATNAME) AS QaQcBatch FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME GROUP BY bs.BSAMPNO)";
            // The alias qaqcBatches is fixed, so this join can be added only once per builder.
            QSource qaqcSource = builder.AddSource(QJoin.Left, query, "qaqcBatches", joinAliase + "." + sampleField + " = qaqcBatches.BSAMPNO");

            qaqcSource.GetField("QaQcBatch").Select();
        }
    }
}
