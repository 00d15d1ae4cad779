/*
 * Reads and writes the special-information fields stored per object in LABOBJSPECINFO, the field
 * definitions in SIFORMDEF and the per-group block prompts in GROUPSIPROMPTS, for both Oracle and
 * non-Oracle connections. Some methods only append statements to a caller's QBulk and
 * DynamicParameters so they run inside a larger script; others open their own connection through
 * the factory and run Dapper queries at once. The SQL dialect comes from the application context:
 * placeholders switch between '@' and ':', and the current-date expression carries the
 * connection's timezone offset. AddOrUpdateBatchSpecFieldsAsync reads group prompts first and
 * feeds their numbers into the batched update script, and RemoveLogBatchSpecialBlockAsync deletes
 * prompts before the spec-info rows of the same blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries
{
	/// <summary>
	/// Holds no per-call state; each method works only from its arguments plus the injected
	/// connection factory, application context and query executor.
	/// </summary>
	public class SpecialFieldsQueries : ISpecialFieldsQueries
	{
		private readonly IConnectionFactory _connectionFactory;
		private readonly IApplicationContext _applicationContext;
		private readonly IQueryExecutor _queryExecutor;
		/// <summary>
		/// Base query for group names; GetSfGroups appends the WHERE clause, which keeps only
		/// FIELDNUM = 0 rows.
		/// </summary>
		private string sqlForGetSFGroups = @"SELECT SINFOFRM as FormName FROM SIFORMDEF";
		/// <summary>
		/// Base query for field definitions; GetDefinedSpecFields appends the group filter,
		/// FIELDNUM &gt; 0 and the ordering.
		/// </summary>
		private string sqlForGetSFSpecFields = @"SELECT SINFOFRM as FormName,  FIELDNUM AS FieldNumber, SIFLDNAME AS FieldName, FLDPROMPT AS Prompt FROM SIFORMDEF";
		/// <summary>
		/// Highest prompt number comes first, so in AddOrUpdateBatchSpecFieldsAsync the first match
		/// per form is that form's largest PROMPTNO.
		/// </summary>
		private readonly string sqlForGetSFSpecFieldGroups = @"select SIPROMPT as Prompt, SIFORM as FormName, PROMPTNO as PromptNo  from GROUPSIPROMPTS where GRPID=@grpId order by PROMPTNO DESC";
		public SpecialFieldsQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext, IQueryExecutor queryExecutor)
		{
			_connectionFactory = connectionFactory;
			_applicationContext = applicationContext;
			_queryExecutor = queryExecutor;
		}

		/// <summary>
		/// Read from the connection's provider on every access.
		/// </summary>
		private bool IsOracle => _applicationContext.ConnectionInfo.Provider == Priletor.Online.Common.DBConnection.DbProvider.Oracle;
		/// <summary>
		/// Prefix for hand-written placeholders: ':' on Oracle, '@' otherwise, matching the names
		/// Dapper binds from anonymous objects.
		/// </summary>
		private string ParamPreefix => IsOracle ? ":" : "@"; 
		/// <summary>
		/// SQL text for the current date shifted by the connection's timezone offset in minutes;
		/// rebuilt on every access and embedded in statements as text, not bound as a parameter.
		/// </summary>
		private string DateExpression => QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle);
		/// <summary>
		/// Subquery used inside UPDATE so MODUSER stores the user's initials, looked up by the user
		/// id bound as UserId.
		/// </summary>
		private string SelectUserInitials => $@"SELECT INITIALS FROM USERHEAD WHERE UNUMBER = {ParamPreefix}UserId";

		/// <summary>
		/// Creates empty spec-info rows for one analysis on a sample; the object id joins sample
		/// and code, e.g. sample "S1" and code "CU" give "S1_|_CU". The DELETE comes first so a
		/// repeated add does not leave a second set of rows; the INSERT then copies every field of
		/// the named form from SIFORMDEF, excluding FIELDNUM 0 rows, with FORMNO 1, a NULL value,
		/// the current date and the user name.
		/// </summary>
		public void ApplyAddAnalysisDefaultScript(QBulk qBulk, DynamicParameters dynamicParameters, string sampleId, string analysisCode, string specInfoBlockName)
		{
			var paramFormName = QueryUtils.Param(dynamicParameters, "siFormName", specInfoBlockName, IsOracle);
			var paramObjId = QueryUtils.Param(dynamicParameters, "siSamplId", $"{sampleId}_|_{analysisCode}", IsOracle);
			var paramUserId = QueryUtils.Param(dynamicParameters, "siUserId", _applicationContext.UserName, IsOracle);

			qBulk.Add($@"DELETE FROM LABOBJSPECINFO WHERE OBJID = {paramObjId} AND OBJTYPE = 'SAMP_ANALYSIS'");
			qBulk.Add($@"INSERT INTO LABOBJSPECINFO (OBJID, OBJTYPE, SIFLDNAME, FORMNO, SIFORMNAME, FIELDNUM, FLDVALUE, FLDPROMPT, MODDATE, MODUSER)
SELECT {paramObjId}, 'SAMP_ANALYSIS', SIFLDNAME, 1, SINFOFRM, FIELDNUM, NULL, FLDPROMPT, {DateExpression}, {paramUserId} FROM SIFORMDEF 
WHERE SINFOFRM = {paramFormName} AND FIELDNUM <> 0");
		}
		/// <summary>
		/// Same delete-then-insert as the default script, but the new rows are copied from the rows
		/// stored against the analysis itself (OBJID equal to the bare analysis code, OBJTYPE
		/// 'ANALYSIS'), so their values, form numbers and prompts carry over to the sample
		/// analysis.
		/// </summary>
		public void ApplyAddAnalysisWithValuesScript(QBulk qBulk, DynamicParameters dynamicParameters,
			string sampleId, string analysisCode, string specInfoBlockName)
		{
			var paramFormName = QueryUtils.Param(dynamicParameters, "siFormName", specInfoBlockName, IsOracle);
			var paramObjId = QueryUtils.Param(dynamicParameters, "siSamplId", $"{sampleId}_|_{analysisCode}", IsOracle);
			var paramUserId = QueryUtils.Param(dynamicParameters, "siUserId", _applicationContext.UserName, IsOracle);
			var paramACodeOldPart = QueryUtils.Param(dynamicParameters, "aCode", analysisCode, IsOracle);

			qBulk.Add($@"DELETE FROM LABOBJSPECINFO WHERE OBJID = {paramObjId} AND OBJTYPE = 'SAMP_ANALYSIS'");
			qBulk.Add($@"INSERT INTO LABOBJSPECINFO (OBJID, OBJTYPE, SIFLDNAME, FORMNO, SIFORMNAME, FIELDNUM, FLDVALUE, FLDPROMPT, MODDATE, MODUSER)
            SELECT {paramObjId}, 'SAMP_ANALYSIS', SIFLDNAME, FORMNO, SIFORMNAME, FIELDNUM, FLDVALUE, FLDPROMPT, {DateExpression}, {paramUserId} FROM LABOBJSPECINFO 
                WHERE SIFORMNAME = {paramFormName} AND OBJID = {paramACodeOldPart} AND OBJTYPE = 'ANALYSIS'");
		}
		/// <summary>
		/// Updates existing field values of one object immediately; a null or empty dictionary
		/// returns before a connection is opened. Rows that do not exist are not created.
		/// </summary>
		public async Task Update(string sampleId, string objType, IDictionary<string, object> specialFields)
		{
			if (specialFields == null || specialFields.Count == 0)
				return;

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();
				var models = new List<object>();
				foreach (var item in specialFields)
				{
					// Property names must match the placeholders in the UPDATE text, including the
					// lower-case objType.
					models.Add(new
					{
						SampleId = sampleId,
						UserId = _applicationContext.UserId,
						Name = item.Key,
						Value = item.Value,
						objType = objType
					});
				}
				var query = $@"UPDATE LABOBJSPECINFO SET FLDVALUE = {ParamPreefix}Value, MODDATE = {DateExpression}, MODUSER = ({SelectUserInitials}) WHERE OBJID = {ParamPreefix}SampleId AND OBJTYPE =  {ParamPreefix}objType AND SIFLDNAME = {ParamPreefix}Name";

				// Dapper runs the statement once per list element, so each dictionary entry
				// updates the row matched by object id, type and field name.
				await connection.ExecuteAsync(query, models);
			}
		}

		/// <summary>
		/// Applies the insert script.
		/// </summary>
		/// <param name="qBulk">The q bulk.</param>
		/// <param name="dynamicParameters">The dynamic parameters.</param>
		/// <param name="objId">The object identifier.</param>
		/// <param name="objType">Type of the object.</param>
		/// <param name="specialFields">The special fields.</param>
		public void ApplyInsertScript(QBulk qBulk, DynamicParameters dynamicParameters, string objId, string objType, IEnumerable<SpecFieldModel> specialFields)
		{
			// Null or empty input adds nothing to the batch.
			if (specialFields == null || specialFields.Count() == 0)
				return;
			foreach (SpecFieldModel item in specialFields)
			{
				// A new QUpdater per field yields one statement per field, all binding into the
				// caller's shared DynamicParameters.
				var qu = new QUpdater(dynamicParameters, IsOracle, "LABOBJSPECINFO");

				qu.AddChange("OBJID", objId);
				qu.AddChange("OBJTYPE", objType);
				qu.AddChange("SIFLDNAME", item.FieldName);
				qu.AddChange("FORMNO", item.FormNo);
				qu.AddChange("SIFORMNAME", item.FormName);
				qu.AddChange("FIELDNUM", item.FieldNumber);
				qu.AddChange("FLDVALUE", item.FieldValue);
				qu.AddChange("FLDPROMPT", item.FieldPrompt);
				// MODDATE receives the SQL date expression text rather than a value computed here.
				qu.AddExpression("MODDATE", DateExpression, false);
				qu.AddChange("MODUSER", _applicationContext.UserId);				
				qBulk.Add(qu.ToString());
			}
		}
		/// <summary>
		/// Applies the update script keyed for "saving sample special fields" case.
		/// </summary>
		/// <param name="qBulk">The q bulk.</param>
		/// <param name="dynamicParameters">The dynamic parameters.</param>
		/// <param name="objId">The object identifier.</param>
		/// <param name="objType">Type of the object.</param>
		/// <param name="specialFields">The special fields.</param>
		public void ApplyUpdateScript(QBulk qBulk, DynamicParameters dynamicParameters, string objId, string objType, IDictionary<string, string> specialFields)
		{
			// Only FLDVALUE, MODDATE and MODUSER are changed; the object id, the type and each
			// dictionary key as field name are the keys that select the row.
			if (specialFields == null || specialFields.Count == 0)
				return;
			foreach (KeyValuePair<string, string> item in specialFields)
			{
				var qu = new QUpdater(dynamicParameters, IsOracle, "LABOBJSPECINFO", mergeType: MergeType.Update);
				qu.AddChange("FLDVALUE", item.Value);
				qu.AddExpression("MODDATE", DateExpression, false);
				qu.AddChange("MODUSER", _applicationContext.UserId);

				qu.AddKey("OBJID", objId);
				qu.AddKey("OBJTYPE", objType);
				qu.AddKey("SIFLDNAME", item.Key);

				qBulk.Add(qu.ToString());
			}
		}
		/// <summary>
		/// Applies the update script for "background save" case.
		/// </summary>
		/// <param name="qBulk">The q bulk.</param>
		/// <param name="dynamicParameters">The dynamic parameters.</param>
		/// <param name="changedSpecInfoFields">The changed special information fields.</param>
		public void ApplyUpdateScript(QBulk qBulk, DynamicParameters dynamicParameters,
			IEnumerable<SpecFieldModel> changedSpecInfoFields)
		{
			if (changedSpecInfoFields == null || changedSpecInfoFields.Count() == 0)
				return;

			foreach (var item in changedSpecInfoFields)
			{
				// Both Insert and Update merge flags are set, and the key is object id, type,
				// field name and form number.
				var qu = new QUpdater(dynamicParameters, IsOracle, "LABOBJSPECINFO", mergeType: MergeType.Insert | MergeType.Update);

				qu.AddKey("OBJID", item.ObjectId);
				qu.AddKey("OBJTYPE", item.ObjectType);
				qu.AddKey("SIFLDNAME", item.FieldName);
				qu.AddKey("FORMNO", item.FormNo);

				// Key columns are repeated as changes, so their values are part of the written
				// column set as well as the match.
				qu.AddChange("OBJID", item.ObjectId);
				qu.AddChange("OBJTYPE", item.ObjectType);
				qu.AddChange("SIFLDNAME", item.FieldName);
				qu.AddChange("FORMNO", item.FormNo);
				qu.AddChange("SIFORMNAME", item.FormName);
				qu.AddChange("FIELDNUM", item.FieldNumber);
				qu.AddChange("FLDVALUE", item.FieldValue);
				qu.AddChange("FLDPROMPT", item.FieldPrompt);
				qu.AddExpression("MODDATE", DateExpression, false);
				qu.AddChange("MODUSER", _applicationContext.UserId);

				qBulk.Add(qu.ToString());
			}
		}
		/// <summary>
		/// Returns stored fields joined to their definitions; the left join keeps rows without a
		/// SIFORMDEF match, whose FLDTYPE and FLDOTHER are then null. The object type is inlined as
		/// a literal with single quotes doubled, e.g. O'X becomes 'O''X'. Callers append further
		/// AND clauses and the ordering.
		/// </summary>
		public static string GetSpecFieldsSql(string objType = "SAMPLE")
		{
			return $@"
SELECT
     ls.OBJID AS ObjectId,
     ls.OBJTYPE AS ObjectType,
     ls.SIFLDNAME AS FieldName,
     ls.FORMNO AS FormNo,
     ls.SIFORMNAME AS FormName,
     ls.FIELDNUM AS FieldNumber,
     ls.FLDVALUE AS FieldValue,
     ls.FLDPROMPT AS FieldPrompt,
     ls.MODDATE AS ModifiedDate,
     ls.MODUSER AS ModifiedUser,
     sf.FLDTYPE,
     sf.FLDOTHER
FROM
    LABOBJSPECINFO ls left join SIFORMDEF sf on ls.SIFLDNAME = sf.SIFLDNAME AND ls.SIFORMNAME = sf.SINFOFRM
WHERE
    OBJTYPE = '{objType?.Replace("'", "''")}'";
		}

		public static string DeleteSpecFieldsSql => @"DELETE FROM LABOBJSPECINFO WHERE OBJTYPE = @objType AND SIFLDNAME IN @fldNames AND OBJID = @objId";
		/// <summary>
		/// Loads one object's fields ordered by FIELDNUM; a form filter, when given, is escaped by
		/// QueryUtils and inlined, while the object id is bound as a parameter.
		/// </summary>
		public async Task<IEnumerable<SpecFieldModel>> GetSpecFieldsAsync(string objectId, string objType = "SAMPLE", string siFldFilter = null)
		{
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();
				var sql = GetSpecFieldsSql(objType);
				if (siFldFilter != null)
				{
					sql = $@"{sql} AND SIFORMNAME = '{QueryUtils.EscapeSymbolsForVarchar(siFldFilter)}'";
				}
				sql += $" AND OBJID = {ParamPreefix}objectId ORDER BY ls.FIELDNUM";
				return (await connection.QueryAsync<SpecFieldModel>(sql, new { objectId }));
			}
		}
		/// <summary>
		/// Loads the fields of every object of the given type, ordered by FIELDNUM, with no object
		/// filter.
		/// </summary>
		public async Task<IEnumerable<SpecFieldModel>> GetSpecFieldsAsync(string objType)
		{
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var sql = GetSpecFieldsSql(objType);
				sql += " ORDER BY ls.FIELDNUM";
				return (await connection.QueryAsync<SpecFieldModel>(sql));
			}
		}

		/// <summary>
		/// Deletes the named fields of one object and returns the number of rows affected.
		/// </summary>
		public async Task<int> DeleteSpecFieldsAsync(IEnumerable<string> fldNames, string objType, string objId)
		{
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();
				var query = _applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(DeleteSpecFieldsSql) : DeleteSpecFieldsSql;
				return (await connection.ExecuteAsync(query, new { objType, fldNames, objId }));
			}
		}

		/// <summary>
		/// Writes a batch of fields for one object in a single script. Each model's FormNo is
		/// replaced by the PromptNo of the first group prompt with the same form name read for the
		/// same id; as that list is ordered descending, prompts (FormA, 3) and (FormA, 1) give
		/// FormNo 3. Forms without a prompt keep their own FormNo.
		/// </summary>
		public async Task AddOrUpdateBatchSpecFieldsAsync(string id, string type, IEnumerable<SpecFieldModel> models)
		{
			if (models == null || !models.Any())
				return;

			var updateSobj = (await GetLogBatchSpecFieldGroups(id));

			// Only the listed properties are copied; ObjectId and ObjectType come from the
			// arguments, not from the models.
			var changedOnly = models.Select(sf =>
				new SpecFieldModel
				{
					FieldValue = sf.FieldValue,
					FormNo = updateSobj?.Where(spcB => spcB.FormName == sf.FormName)?.FirstOrDefault()?.PromptNo ?? sf.FormNo,
					FormName = sf.FormName,
					FieldName = sf.FieldName,
					ObjectId = id,
					ObjectType = type,
					FieldPrompt = sf.FieldPrompt,
					FieldNumber = sf.FieldNumber
				});
			
			var batch = new QBulk(IsOracle);
			ApplyUpdateScript(batch, batch.DynamicParameters, changedOnly);

			// No statements means nothing to run and no connection is opened.
			if (!batch.Any())
				return;

			var script = batch.ToString();
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();				
				// The whole script is converted for Oracle at once and executed with the batch's
				// collected parameters.
				await connection.ExecuteAsync(IsOracle ? QueryUtils.ConvertToOracle(script) : script, batch.DynamicParameters);
			}			
		}

		public async Task<IEnumerable<SpecFieldGroupModel>> GetSfGroups(IEnumerable<string> excludedNames)
		{
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var sql = sqlForGetSFGroups;
				connection.Open();
				if (excludedNames != null && excludedNames.Any())
				{
					sql = sql + $" WHERE SINFOFRM NOT IN @excludedNames AND";
				}
				else
				{
					sql = sql + $" WHERE ";
				}
				sql = sql + $"  FIELDNUM = 0 ";
				var query = _applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;
				return (await connection.QueryAsync<SpecFieldGroupModel>(query, new  { excludedNames }));
			}
		}

		/// <summary>
		/// Returns field definitions with FIELDNUM &gt; 0 for the given groups, ordered by field
		/// number; null or empty input returns an empty list without running a query, though the
		/// connection is still opened.
		/// </summary>
		public async Task<IEnumerable<SpecFieldDbModel>> GetDefinedSpecFields(IEnumerable<string> specFieldGroupNames)
		{
			IEnumerable<SpecFieldDbModel> specFieldValues = new List<SpecFieldDbModel>();
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var sql = sqlForGetSFSpecFields;
				connection.Open();
				if (specFieldGroupNames != null && specFieldGroupNames.Any())
				{
					sql = sql + $" WHERE SINFOFRM IN @specFieldGroupNames AND FIELDNUM > 0 ";
					sql = sql + $" ORDER BY FIELDNUM";
					var query = _applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;
					specFieldValues = (await connection.QueryAsync<SpecFieldDbModel>(query, new { specFieldGroupNames }));
				}
			}
			return specFieldValues;
		}
		/// <summary>
		/// Appends new prompts to a group, numbering from one past its highest PROMPTNO, or from 1
		/// when it has none. With PROMPTNO 1 to 3 stored, three new prompts get 4, 5 and 6; blank
		/// prompts are skipped and use up no number.
		/// </summary>
		public async Task AddSpecialBlockPromptsAsync(IEnumerable<SpecFieldGroupModel> models, string grpId)
		{
			if (models == null || !models.Any())
				return;
			var batch = new QBulk(IsOracle);
			// On Oracle, plain text replacement turns ISNULL into NVL and the '@' prefix into ':'.
			var promptNoQuery = "(SELECT ISNULL(MAX(PROMPTNO), 0) + 1 FROM GROUPSIPROMPTS WHERE GRPID=@grpId)";

			if (IsOracle)
			{
				promptNoQuery = promptNoQuery.Replace("ISNULL", "NVL");
				promptNoQuery = promptNoQuery.Replace("@", ":");
			}

			int max;
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				// The starting number is read once before the batch runs, and the increments below
				// happen in memory.
				max = await connection.QueryFirstAsync<int>(promptNoQuery, new
				{
					grpId
				});
			}

			foreach (var sBlock in models)
			{				
				if (string.IsNullOrEmpty(sBlock.Prompt))
					continue;

				var updater = new QUpdater(batch.DynamicParameters, IsOracle, "GROUPSIPROMPTS");
				updater.AddKey("GRPID", grpId);
				updater.AddChange("GRPID", grpId);
				updater.AddChange("PROMPTNO", max++);				
				updater.AddChange("SIFORM", sBlock.FormName);
				updater.AddChange("SIPROMPT", sBlock.Prompt);			

				batch.Add(updater.ToString());
			}
			await _queryExecutor.ExecuteAsync(batch);
		}
		/// <summary>
		/// Removes the given blocks from a group in two steps on one connection: first their
		/// GROUPSIPROMPTS rows, then the spec-info rows whose OBJID is the group id and whose form
		/// name is a deleted block.
		/// </summary>
		public async Task RemoveLogBatchSpecialBlockAsync(IEnumerable<string> specialBlocksDeleted, string grpId)
		{
			if (specialBlocksDeleted == null || !specialBlocksDeleted.Any())
				return;

			var deleteSobj = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
			ApplyRemoveSpecialInfoBlocksScript(deleteSobj, specialBlocksDeleted, grpId);
			var script = deleteSobj.ToString();
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();
				if (string.IsNullOrEmpty(script))
					return;

				await connection.ExecuteScalarAsync<int>(script, deleteSobj.DynamicParameters);
				// A separate QBulk keeps this batch's @grpId and @blockN parameters from colliding
				// with the same names in the first batch.
				var deleteSobjInfoBlock = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
				ApplyRemoveSpecialInfoScript(deleteSobjInfoBlock, specialBlocksDeleted, grpId);
				await connection.ExecuteScalarAsync<int>(deleteSobjInfoBlock.ToString(), deleteSobjInfoBlock.DynamicParameters);
			}
		}
		public void ApplyRemoveSpecialInfoBlocksScript(QBulk qBulk, IEnumerable<string> specialBlocksDeleted, string grpId)
		{
			if (specialBlocksDeleted == null || !specialBlocksDeleted.Any())
				return;

			qBulk.DynamicParameters.Add("@grpId", grpId);
			var i = 0;
			foreach (string block in specialBlocksDeleted)
			{
				string sql = string.Format("DELETE FROM GROUPSIPROMPTS WHERE GRPID = @grpId AND SIFORM = @block{0}", i);
				qBulk.DynamicParameters.Add(string.Format("@block{0}", i), block);
				sql = IsOracle ? sql.ConvertToOracle() : sql;
				qBulk.Add(sql);
				i++;
			}
		}
		/// <summary>
		/// Deletes stored spec-info rows whose OBJTYPE is the title of EntityType.Sample, using the
		/// group id as the object id.
		/// </summary>
		private void ApplyRemoveSpecialInfoScript(QBulk qBulk, IEnumerable<string> specInfoBlockNames, string grpId)
		{
			if (specInfoBlockNames == null || !specInfoBlockNames.Any())
				return;
			qBulk.DynamicParameters.Add("@grpId", grpId);
			var t = 0;
			foreach (string infoBlockName in specInfoBlockNames)
			{
				string sql = String.Format(
					"DELETE FROM LABOBJSPECINFO WHERE OBJTYPE = '{0}' AND OBJID = @grpId AND SIFORMNAME = @block{1}",
					EntityType.Sample.GetTitle2(), t);
				qBulk.DynamicParameters.Add(string.Format("@block{0}", t), infoBlockName);
				qBulk.Add(IsOracle ? sql.ConvertToOracle() : sql);
				t++;
			}
		}
		/// <summary>
		/// Returns a group's prompts, highest PROMPTNO first; a null or empty id gives an empty
		/// list without running a query.
		/// </summary>
		public async Task<IEnumerable<SpecFieldGroupModel>> GetLogBatchSpecFieldGroups(string grpId)
		{
			IEnumerable<SpecFieldGroupModel> specFieldGroups = new List<SpecFieldGroupModel>();
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var sql = sqlForGetSFSpecFieldGroups;
				connection.Open();
				if (String.IsNullOrEmpty(grpId))
				{
					return specFieldGroups;
				}
				var query = _applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;
				specFieldGroups = await connection.QueryAsync<SpecFieldGroupModel>(query, new { grpId });
			}
			return specFieldGroups;
		}
		/// <summary>
		/// Renames existing prompts: each non-blank prompt sets SIPROMPT on the row keyed by group
		/// id and its PromptNo, leaving form names and numbers unchanged.
		/// </summary>
		public async Task ChangeSpecialBlockPromptsAsync(IEnumerable<SpecFieldGroupModel> specFieldBlocksChanged, string updateModelGroupId)
		{
			if (specFieldBlocksChanged == null || !specFieldBlocksChanged.Any())
				return;

			var batch = new QBulk(IsOracle);
			foreach (var block in specFieldBlocksChanged)
			{
				if (string.IsNullOrEmpty(block.Prompt))
					continue;

				var updater = new QUpdater(batch.DynamicParameters, IsOracle, "GROUPSIPROMPTS", mergeType: MergeType.Update);
				updater.AddKey("GRPID", updateModelGroupId);
				updater.AddKey("PROMPTNO", block.PromptNo);
				updater.AddChange("SIPROMPT", block.Prompt);			

				batch.Add(updater.ToString());
			}
			await _queryExecutor.ExecuteAsync(batch);
		}

		/// <summary>
		/// Returns complete definition rows, all columns, for the given groups; null or empty input
		/// returns an empty array without opening a connection.
		/// </summary>
		public async Task<IEnumerable<SpecFieldDefModel>> GetFullDefinedSpecFields(IEnumerable<string> specFieldGroupNames)
		{
			if (specFieldGroupNames == null || !specFieldGroupNames.Any())
				return new SpecFieldDefModel[0];

			var  sql = "SELECT * FROM SIFORMDEF WHERE SINFOFRM IN @specFieldGroupNames";
			if (_applicationContext.ConnectionInfo.IsOracle)
			{
				sql = QueryUtils.ConvertToOracle(sql);
			}

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				return await connection.QueryAsync<SpecFieldDefModel>(sql, new { specFieldGroupNames });
			}			
		}
	}
}
