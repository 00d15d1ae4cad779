/*
 * Lists files stored in LABOBJOBJECTS, together with the user who last changed each one.
 * AttachmentsQuery builds the base SELECT and adds its parameters to the caller's
 * DynamicParameters. GetPageAsync wraps that SELECT as subquery "att" in QBuilder, then filters,
 * sorts, counts and pages by its column aliases. GetBasicAttachments runs the base SELECT directly
 * with a fixed order. ObjectType turns a page's entity type into the OBJTYPE value used in the
 * WHERE clause.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Attachment lists over the files of lab objects (LABOBJOBJECTS), each with the user who
    /// stored it. A file without data is a link.
    /// </summary>
    public class AttachmentQueries : IAttachmentQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public AttachmentQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// One page of the attachments of a sample, an analysis ("sample_|_analysis") or a log
        /// batch, filtered and sorted by the attachment fields.
        /// </summary>
        public async Task<IEnumerable<AttachmentQueryModel>> GetPageAsync(string objectCode, EntityType objectType, int skip, int take, bool includeTotal, AttachmentFilter filter, AttachmentSortFields sortField, SortOrder sortOrder)
        {
            var parameters = new DynamicParameters(new { Offset = skip, Limit = take });
            var query = new QBuilder(parameters, IsOracle);
            // The subquery shares the parameter set, so its objType and objId placeholders stay
            // bound once it is wrapped.
            var source = query.AddSource($"({AttachmentsQuery(parameters, ObjectType(objectType), objectCode)})", "att");

            // One map serves both sorting and filtering. CreatedBy maps to the Initials column, so
            // the creator filter matches initials, not the user's name.
            var fields = new Dictionary<AttachmentSortFields, QField>
            {
                { AttachmentSortFields.Reference, source.GetField("Reference", "Reference") },
                { AttachmentSortFields.Description, source.GetField("Description", "Description") },
                { AttachmentSortFields.AttachmentType, source.GetField("AttachmentType", "AttachmentType") },
                { AttachmentSortFields.CreatedOn, source.GetField("CreatedOn", "CreatedOn") },
                { AttachmentSortFields.CreatedBy, source.GetField("Initials", "Initials") }
            };
            foreach (var field in fields.Values)
            {
                field.Select();
            }
            // These columns are returned but cannot be sorted or filtered here.
            foreach (var name in new[] { "ObjId", "ObjType", "ObjNumb", "SourceType", "IsExists", "UserName", "DefaultPhoto", "ImageLink", "CurrentState" })
            {
                source.GetField(name, name).Select();
            }
            // A sortField missing from the map throws KeyNotFoundException; the order's title
            // supplies the direction text.
            fields[sortField].Sort(sortOrder.GetTitle());

            var queryFilter = query.GetFilter();
            if (!string.IsNullOrEmpty(filter?.Reference)) queryFilter.AddLike(fields[AttachmentSortFields.Reference], filter.Reference);
            if (!string.IsNullOrEmpty(filter?.Description)) queryFilter.AddLike(fields[AttachmentSortFields.Description], filter.Description);
            // The enum is compared as an int, which matches the integer the base query's CASE
            // yields for Link or Copy.
            if (filter?.AttachmentType != null) queryFilter.AddEqual(fields[AttachmentSortFields.AttachmentType], (int)filter.AttachmentType.Value);
            // From gives the lower bound and To the upper bound; either bound may be left out.
            if (filter?.CreatedOn?.From != null) queryFilter.AddLarger(fields[AttachmentSortFields.CreatedOn], filter.CreatedOn.From.Value);
            if (filter?.CreatedOn?.To != null) queryFilter.AddLess(fields[AttachmentSortFields.CreatedOn], filter.CreatedOn.To.Value);
            if (!string.IsNullOrEmpty(filter?.CreatedBy)) queryFilter.AddLike(fields[AttachmentSortFields.CreatedBy], filter.CreatedBy);

            if (includeTotal)
            {
                query.WrapTotal();
            }
            // Paging wraps the query after the optional total, so the total counts every filtered
            // row, not just this page.
            var sql = query.WrapPaging().ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AttachmentQueryModel>(sql, parameters);
            }
        }

        /// <summary>
        /// Every attachment of one object type, or of one object of it when locationCode is given.
        /// </summary>
        public async Task<IEnumerable<AttachmentQueryModel>> GetBasicAttachments(string objectTypeName, string locationCode = null)
        {
            var parameters = new DynamicParameters();
            // The ORDER BY can name the table alias o only because this query is not wrapped in a
            // subquery.
            var sql = $"{AttachmentsQuery(parameters, objectTypeName, locationCode)} ORDER BY o.OBJID, o.OBJNUMB";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AttachmentQueryModel>(sql, parameters);
            }
        }

        /// <summary>
        /// The object type under which files of each page are stored.
        /// </summary>
        private static string ObjectType(EntityType objectType)
        {
            // Analysis pages map to a fixed type name and log batches to the enum's second title;
            // every other type uses its upper-cased title.
            switch (objectType)
            {
                case EntityType.Analysis:
                    return "SAMP_ANALYSIS";
                case EntityType.LogBatch:
                    return objectType.GetTitle2();
                default:
                    return objectType.GetTitle().ToUpperInvariant();
            }
        }

        private string AttachmentsQuery(DynamicParameters parameters, string objType, string objId)
        {
            var userName = QueryUtils.Concat(IsOracle, "uh.FIRSTNAME", "' '", "uh.LASTNAME");
            // An attachment with no OBJDATA is reported as a Link, otherwise as a Copy. SourceType
            // and IsExists are constants for every row. The LEFT JOINs keep files whose MODUSER
            // has no USERHEAD row, and the user columns come back null.
            var sql = $@"SELECT o.OBJID AS ObjId, o.OBJTYPE AS ObjType, o.OBJNUMB AS ObjNumb, o.OBJSPEC AS Reference, o.OBJDESCR AS Description,
  o.MODDATE AS CreatedOn, CASE WHEN o.OBJDATA IS NULL THEN {(int)AttachmentType.Link} ELSE {(int)AttachmentType.Copy} END AS AttachmentType,
  {(int)AttachmentSourceType.LabObjects} AS SourceType, 1 AS IsExists,
  o.MODUSER AS Initials, LTRIM(RTRIM({userName})) AS UserName, ue.DefaultPhoto AS DefaultPhoto, up.Path AS ImageLink, uh.CURRENT_STATE AS CurrentState
FROM LABOBJOBJECTS o
  LEFT JOIN USERHEAD uh ON uh.INITIALS = o.MODUSER
  LEFT JOIN CIM_UserExtensions ue ON ue.Id = uh.UNUMBER
  LEFT JOIN CIM_Uploads up ON up.Id = ue.UploadId
WHERE o.OBJTYPE = {parameters.Param("objType", objType, IsOracle)}";
            // Only null skips the object filter; an empty string still adds OBJID = ''.
            if (objId != null)
            {
                sql += $" AND o.OBJID = {parameters.Param("objId", objId, IsOracle)}";
            }

            return sql;
        }
    }
}
