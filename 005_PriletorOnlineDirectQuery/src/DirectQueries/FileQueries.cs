/*
 * Reads and writes files attached to lab objects in LABOBJOBJECTS, keyed by object id, object type
 * and a per-object number. Column names come from the LabObjObjectsFields titles, and every
 * statement binds its values through Dapper parameters for Oracle or SQL Server. Lists select only
 * the descriptive columns plus null tests on the data; single-file reads also return the data and
 * its scaled copy. Inserts first find the next number and then write the row. Updates and deletes
 * can be collected into a caller's QBulk through the Apply methods, so that several of them run in
 * one call.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Files attached to lab objects (LABOBJOBJECTS), numbered per object type and object id. A
    /// row without data is a link: its specification holds the path.
    /// </summary>
    public class FileQueries : IFileQueries
    {
        private const string TABLE = "LABOBJOBJECTS";

        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public FileQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        private string Now => _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle);

        /// <summary>
        /// Every statement takes its column names from the enum's GetTitle, so changing a title
        /// changes that column in all of them.
        /// </summary>
        private static string Column(LabObjObjectsFields field) => field.GetTitle();

        /// <summary>
        /// The blob itself is left out of the lists. ObjDataIsNull and IsLink are the same null
        /// test under two names, so a row without data reads as a link.
        /// </summary>
        private static string InfoColumns => $@"{Column(LabObjObjectsFields.ObjId)} AS ObjId, {Column(LabObjObjectsFields.ObjType)} AS ObjType, {Column(LabObjObjectsFields.ObjNumb)} AS ObjNumb,
  {Column(LabObjObjectsFields.ObjDescr)} AS ObjDescr, {Column(LabObjObjectsFields.ObjSpec)} AS ObjSpec, {Column(LabObjObjectsFields.ModDate)} AS ModDate,
  {Column(LabObjObjectsFields.ModUser)} AS ModUser, {Column(LabObjObjectsFields.Hsec)} AS Hsec,
  CASE WHEN {Column(LabObjObjectsFields.ObjData)} IS NULL THEN 1 ELSE 0 END AS ObjDataIsNull,
  CASE WHEN {Column(LabObjObjectsFields.ObjData)} IS NULL THEN 1 ELSE 0 END AS IsLink";

        /// <summary>
        /// The files of a sample and of its analyses: images, or every other file, by the
        /// extension of the specification against the Image upload type; modified keeps only those
        /// changed after it.
        /// </summary>
        public async Task<IEnumerable<FileInfoModel>> GetFileInfoListAsync(string sampNo, bool images = true, DateTime? modified = null)
        {
            var parameters = new DynamicParameters();
            var sampNoParam = parameters.Param("sampNo", sampNo, IsOracle);
            // The underscores are escaped for the ESCAPE '\' clause below. The pattern therefore
            // means sampNo, then the literal text _|_, then anything: for sampNo S1 it matches
            // S1_|_2 but not S12.
            var analysisPattern = parameters.Param("analysisPattern", sampNo + "\\_|\\_%", IsOracle);
            var spec = Column(LabObjObjectsFields.ObjSpec);
            // Builds ",ext1,ext2," from the lower-cased Extensions of the Image upload type and
            // looks in it for ",ext,", where ext is the lower-cased text after the last dot of the
            // specification. For scan.PNG, SQL Server reverses it to GNP.nacs, finds the dot at
            // position 4, keeps 3 characters and reverses them back, giving png. Oracle takes the
            // text after INSTR(spec, '.', -1). With no dot, both forms use the whole
            // specification.
            var imageTest = IsOracle
                ? $"(SELECT ',' || LOWER(Extensions) || ',' FROM CIM_UploadTypes WHERE Name = 'Image') LIKE '%,' || LOWER(SUBSTR({spec}, INSTR({spec}, '.', -1) + 1)) || ',%'"
                : $"(SELECT ',' + LOWER(Extensions) + ',' FROM CIM_UploadTypes WHERE Name = 'Image') LIKE '%,' + LOWER(REVERSE(LEFT(REVERSE({spec}), CHARINDEX('.', REVERSE({spec}) + '.') - 1))) + ',%'";

            // If there is no Image row, the subquery is null and the LIKE test is unknown, so the
            // file appears in neither the image list nor the NOT list.
            var sql = $@"SELECT {InfoColumns} FROM {TABLE}
WHERE (({Column(LabObjObjectsFields.ObjType)} = 'SAMPLE' AND {Column(LabObjObjectsFields.ObjId)} = {sampNoParam})
  OR ({Column(LabObjObjectsFields.ObjType)} = 'SAMP_ANALYSIS' AND {Column(LabObjObjectsFields.ObjId)} LIKE {analysisPattern} ESCAPE '\'))
  AND {(images ? string.Empty : "NOT ")}({imageTest})";
            if (modified.HasValue)
            {
                // The test is strictly later than modified, so a file stamped at exactly that time
                // is not returned.
                sql += $" AND {Column(LabObjObjectsFields.ModDate)} > {parameters.Param("modified", modified.Value, IsOracle)}";
            }

            return await QueryAsync<FileInfoModel>(sql, parameters);
        }

        public async Task<FileDataModel> GetFileAsync(string objId, string objType, int objNumb)
        {
            var parameters = new DynamicParameters();
            var sql = $@"SELECT {InfoColumns}, {Column(LabObjObjectsFields.ObjData)} AS ObjData, {Column(LabObjObjectsFields.DataScaled)} AS DataScaled
FROM {TABLE} WHERE {KeyCondition(parameters, objId, objType)} AND {Column(LabObjObjectsFields.ObjNumb)} = {parameters.Param("objNumb", objNumb, IsOracle)}";
            // Unlike the lists, this read also returns ObjData and DataScaled; no matching row
            // gives null.
            return (await QueryAsync<FileDataModel>(sql, parameters)).FirstOrDefault();
        }

        public async Task AddFileQueryAsync(FileDataModel model)
        {
            // Inserts the same way as AddFileAsync but does not read the new row back.
            await InsertAsync(model);
        }

        /// <summary>
        /// The new file gets the next number of its object.
        /// </summary>
        public async Task<FileInfoModel> AddFileAsync(FileDataModel model)
        {
            // The description is read after the insert, so the result carries the stored number
            // and stamps but not the data.
            var objNumb = await InsertAsync(model);
            return await GetFileDescriptionAsync(model.ObjId, model.ObjType, objNumb);
        }

        public async Task DeleteAsync(string objId, string objType, IEnumerable<int> numbers)
        {
            var bulk = new QBulk(IsOracle);
            ApplyDeleteScript(bulk, objId, objType, numbers);
            // An empty bulk is never sent to the server; that is the case when numbers is null or
            // empty.
            if (bulk.Any())
            {
                await ExecuteAsync(bulk.ToString(), bulk.DynamicParameters);
            }
        }

        /// <summary>
        /// Writes the description, and the specification and data when data is given.
        /// </summary>
        public async Task UpdateFileAsync(FileDataModel model)
        {
            var parameters = new DynamicParameters();
            var changes = $"{Column(LabObjObjectsFields.ObjDescr)} = {parameters.Param("objDescr", model.ObjDescr, IsOracle)}";
            // Without new data, only the description and the stamps change, and the stored
            // specification and data stay as they are. With data, DataScaled is written too, as a
            // null blob when it is null.
            if (model.ObjData != null)
            {
                changes += $", {Column(LabObjObjectsFields.ObjSpec)} = {parameters.Param("objSpec", model.ObjSpec, IsOracle)}"
                    + $", {Column(LabObjObjectsFields.ObjData)} = {BinaryParam(parameters, "objData", model.ObjData)}"
                    + $", {Column(LabObjObjectsFields.DataScaled)} = {BinaryParam(parameters, "dataScaled", model.DataScaled)}";
            }

            var sql = $"UPDATE {TABLE} SET {changes}, {Stamp(parameters)} WHERE {KeyCondition(parameters, model.ObjId, model.ObjType)} AND {Column(LabObjObjectsFields.ObjNumb)} = {parameters.Param("objNumb", model.ObjNumb, IsOracle)}";
            await ExecuteAsync(sql, parameters);
        }

        public async Task<IEnumerable<FileInfoModel>> GetFilesDescriptionAsync(string objId, string objType)
        {
            var parameters = new DynamicParameters();
            var sql = $"SELECT {InfoColumns} FROM {TABLE} WHERE {KeyCondition(parameters, objId, objType)} ORDER BY {Column(LabObjObjectsFields.ObjNumb)}";
            return await QueryAsync<FileInfoModel>(sql, parameters);
        }

        public async Task<FileInfoModel> GetFileDescriptionAsync(string objId, string objType, int objNumb)
        {
            var parameters = new DynamicParameters();
            var sql = $"SELECT {InfoColumns} FROM {TABLE} WHERE {KeyCondition(parameters, objId, objType)} AND {Column(LabObjObjectsFields.ObjNumb)} = {parameters.Param("objNumb", objNumb, IsOracle)}";
            return (await QueryAsync<FileInfoModel>(sql, parameters)).FirstOrDefault();
        }

        public async Task UpdateFileDescAsync(FileInfoModel model)
        {
            var bulk = new QBulk(IsOracle);
            ApplyUpdateFileDescScript(bulk, model);
            await ExecuteAsync(bulk.ToString(), bulk.DynamicParameters);
        }

        public void ApplyUpdateFileDescScript(QBulk qBulk, FileInfoBasicModel model)
        {
            // The statement binds into the bulk's own DynamicParameters, so a caller can collect
            // it with other statements and run them together, as UpdateFileDescAsync does.
            var parameters = qBulk.DynamicParameters;
            qBulk.Add($"UPDATE {TABLE} SET {Column(LabObjObjectsFields.ObjDescr)} = {parameters.Param("objDescr", model.ObjDescr, IsOracle)}, {Stamp(parameters)} WHERE {KeyCondition(parameters, model.ObjId, model.ObjType)} AND {Column(LabObjObjectsFields.ObjNumb)} = {parameters.Param("objNumb", model.ObjNumb, IsOracle)}");
        }

        /// <summary>
        /// No numbers adds nothing.
        /// </summary>
        public void ApplyDeleteScript(QBulk qBulk, string objId, string objType, IEnumerable<int> numbers)
        {
            // Repeated numbers are removed before the condition is built; for example, 3, 3, 5
            // becomes 3, 5.
            var numberList = numbers?.Distinct().ToList();
            if (numberList == null || !numberList.Any())
            {
                return;
            }

            var parameters = qBulk.DynamicParameters;
            // The number condition comes from QueryUtils.SplitInExpression over the distinct list,
            // with its values added to the same parameters as the key.
            qBulk.Add($"DELETE FROM {TABLE} WHERE {KeyCondition(parameters, objId, objType)} AND {QueryUtils.SplitInExpression(Column(LabObjObjectsFields.ObjNumb), "objNumb", numberList, parameters, IsOracle)}");
        }

        /// <summary>
        /// Inserts under the next free number of the object and returns that number.
        /// </summary>
        private async Task<int> InsertAsync(FileDataModel model)
        {
            var parameters = new DynamicParameters();
            // COALESCE makes the first file of an object number 1. With numbers 1, 2 and 5 in use
            // the next is 6, so gaps are not reused.
            var numberSql = $"SELECT COALESCE(MAX({Column(LabObjObjectsFields.ObjNumb)}), 0) + 1 FROM {TABLE} WHERE {KeyCondition(parameters, model.ObjId, model.ObjType)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // The number is read on this connection and then bound into the insert that
                // follows on the same connection.
                var objNumb = await connection.ExecuteScalarAsync<int>(numberSql, parameters);

                // The key is bound again as objIdNew and objTypeNew, because objId and objType
                // already sit in these parameters from the number query.
                var insert = $@"INSERT INTO {TABLE} ({Column(LabObjObjectsFields.ObjId)}, {Column(LabObjObjectsFields.ObjType)}, {Column(LabObjObjectsFields.ObjNumb)}, {Column(LabObjObjectsFields.ObjDescr)}, {Column(LabObjObjectsFields.ObjSpec)}, {Column(LabObjObjectsFields.ObjData)}, {Column(LabObjObjectsFields.DataScaled)}, {Column(LabObjObjectsFields.ModDate)}, {Column(LabObjObjectsFields.ModUser)}, {Column(LabObjObjectsFields.Hsec)})
VALUES ({parameters.Param("objIdNew", model.ObjId, IsOracle)}, {parameters.Param("objTypeNew", model.ObjType, IsOracle)}, {parameters.Param("objNumb", objNumb, IsOracle)}, {parameters.Param("objDescr", model.ObjDescr, IsOracle)}, {parameters.Param("objSpec", model.ObjSpec, IsOracle)},
  {BinaryParam(parameters, "objData", model.ObjData)}, {BinaryParam(parameters, "dataScaled", model.DataScaled)}, {Now}, {parameters.Param("modUser", _applicationContext.UserName, IsOracle)}, {parameters.Param("hSec", _applicationContext.Hsec, IsOracle)})";
                await connection.ExecuteAsync(insert, parameters);
                return objNumb;
            }
        }

        private string KeyCondition(DynamicParameters parameters, string objId, string objType)
        {
            return $"{Column(LabObjObjectsFields.ObjId)} = {parameters.Param("objId", objId, IsOracle)} AND {Column(LabObjObjectsFields.ObjType)} = {parameters.Param("objType", objType, IsOracle)}";
        }

        private string Stamp(DynamicParameters parameters)
        {
            // Every change writes the same three stamps: the time-zone adjusted current time, the
            // context's user name and its Hsec.
            return $"{Column(LabObjObjectsFields.ModDate)} = {Now}, {Column(LabObjObjectsFields.ModUser)} = {parameters.Param("modUser", _applicationContext.UserName, IsOracle)}, {Column(LabObjObjectsFields.Hsec)} = {parameters.Param("hSec", _applicationContext.Hsec, IsOracle)}";
        }

        /// <summary>
        /// Typed as binary so that a null is stored as a null blob.
        /// </summary>
        private string BinaryParam(DynamicParameters parameters, string name, byte[] value)
        {
            // The value is added under the name GetVacantParamName returns, with DbType.Binary.
            var paramName = parameters.GetVacantParamName(name, value, IsOracle);
            parameters.Add(paramName, value, DbType.Binary);
            return paramName;
        }

        private async Task<IEnumerable<T>> QueryAsync<T>(string sql, DynamicParameters parameters)
        {
            // Each query and execute takes a new connection from the factory and disposes it when
            // done. Only InsertAsync keeps one connection across two statements.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<T>(sql, parameters);
            }
        }

        private async Task ExecuteAsync(string sql, DynamicParameters parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }
    }
}
