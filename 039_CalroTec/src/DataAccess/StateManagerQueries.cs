/*
 * Reads workflow state definitions and transitions, and reads or sets the current state of
 * workflow entities. For each entity type, WFEntityMappings supplies three things: the object-type
 * name used to filter STATEMASTER and STATETRANSITIONS, the table holding the entity, and its key
 * columns. Key values come from a caller dictionary keyed by column name. Each query is built in
 * SQL Server syntax, converted with DatabaseUtils.ConvertToOracle when IsOracle is set, and run on
 * a connection disposed at the end of the call.
 */
using Dapper;
using CalroTec.Exceptions;
using CalroTec.Models;
using CalroTec.Utils;
using CalroTec.Utils.Enums;
using CalroTec.Utils.Mappings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CalroTec.DataAccess
{
    internal class StateManagerQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public StateManagerQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>
        /// Returns the states defined for the entity type, ordered by SORTORDER then STATENAME. The
        /// object-type name is placed in the SQL as a quoted literal rather than as a parameter.
        /// </summary>
        public IEnumerable<StateModel> GetStates(WFEntityType entityType)
        {
            IEnumerable<StateModel> states = new StateModel[] { };
            var query = $@"SELECT * FROM STATEMASTER s WHERE s.OBJECTTYPE = '{WFEntityMappings.Map[entityType].Name}' ORDER BY s.SORTORDER, s.STATENAME";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                var queryResult = conn.Query<StateModel>(query, buffered: true);
                // ToArray copies the rows while the connection is still open. Because the variable
                // starts as an empty array, the method never returns null.
                if (queryResult != null) states = queryResult.ToArray();
            }
            return states;
        }

        public StateModel GetStateByName(WFEntityType entityType, string stateName)
        {
            var parms = new DynamicParameters();
            parms.Add("@stateName", stateName);
            var query = $@"SELECT * FROM STATEMASTER s WHERE s.OBJECTTYPE = '{WFEntityMappings.Map[entityType].Name}' AND s.STATENAME = @stateName";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                // QueryFirstOrDefault returns the first match, or null when the entity type has no
                // state with that name.
                return conn.QueryFirstOrDefault<StateModel>(query, parms);
            }
        }

        /// <summary>
        /// Counts rows in the entity's table whose key columns equal the values in keys. Every
        /// mapped key column must be present in keys, or the dictionary indexer throws.
        /// </summary>
        public bool CheckEntityExists(WFEntityType entityType, IDictionary<string, object> keys)
        {
            var parms = new DynamicParameters();
            var keyClauses = WFEntityMappings.MapEntityKeys[entityType].Select(x => $@" AND t.{x.Name} = @p{x.Name}");
            // WHERE 1=1 lets every key clause begin with AND. For a single key SAMPNO, the text
            // ends with WHERE 1=1  AND t.SAMPNO = @pSAMPNO.
            var query = $@"SELECT count(*) FROM {WFEntityMappings.Map[entityType].TableName} t WHERE 1=1 {string.Join(" ", keyClauses)}";
            foreach (var key in WFEntityMappings.MapEntityKeys[entityType]) parms.Add($@"@p{key.Name}", keys[key.Name]);
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                var queryResult = conn.Query<int>(query, parms, buffered: true);
                // count(*) yields one row, so this is true when at least one entity row matched.
                return queryResult != null && queryResult.Any(x => x > 0);
            }
        }

        /// <summary>
        /// Returns Current_State for the keyed row, or null when no row matches.
        /// QuerySingleOrDefault throws if the keys match several rows.
        /// </summary>
        public string GetCurrentState(WFEntityType entityType, IDictionary<string, object> keys)
        {
            var parms = new DynamicParameters();
            var keyClauses = WFEntityMappings.MapEntityKeys[entityType].Select(x => $@" AND t.{x.Name} = @p{x.Name}");
            var query = $@"SELECT Current_State FROM {WFEntityMappings.Map[entityType].TableName} t WHERE 1=1 {string.Join(" ", keyClauses)}";
            foreach (var key in WFEntityMappings.MapEntityKeys[entityType]) parms.Add($@"@p{key.Name}", keys[key.Name]);
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<string>(query, parms);
            }
        }

        /// <summary>
        /// Sets Current_State to the end state's name and applies any additional column changes in
        /// the same UPDATE, on the row or rows selected by the entity's keys.
        /// </summary>
        public void UpdateState(WFEntityType entityType, IDictionary<string, object> keys, StateModel endState, IDictionary<WFEntityColumnModel, object> additionalChanges)
        {
            var parms = new DynamicParameters();
            parms.Add($@"@stateName", endState.StateName);
            // Key clauses omit the t. alias because this UPDATE names the table without one.
            var keyClauses = WFEntityMappings.MapEntityKeys[entityType].Select(x => $@" AND {x.Name} = @p{x.Name}");
            foreach (var key in WFEntityMappings.MapEntityKeys[entityType]) parms.Add($@"@p{key.Name}", keys[key.Name]);
            var setClauses = new StringBuilder();
            foreach (var change in additionalChanges.OrderBy(x => x.Key.Name))
            {
                if (change.Value is SqlExpressionValue sqlExpr) // value is raw sql and should not be parameterized
                    setClauses.Append($", {change.Key.Name} = {sqlExpr.Value}");
                else
                {
                    // Change parameters use the @pu prefix and key parameters use @p, so a column
                    // that is both a key and a changed column gets two separate parameters.
                    setClauses.Append($", {change.Key.Name} = @pu{change.Key.Name}");
                    parms.Add($@"@pu{change.Key.Name}", change.Value);
                }
            }
            // Every appended clause starts with a comma, so it follows Current_State = @stateName
            // directly. With no additional changes, only the state is set.
            var query = $@"UPDATE {WFEntityMappings.Map[entityType].TableName} SET Current_State = @stateName{setClauses} WHERE 1=1 {string.Join(" ", keyClauses)}";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                conn.Execute(query, parms);
            }
        }

        /// <summary>
        /// Lists manual transitions (TRANSMODE 'M') for the entity type. Without a user they are
        /// ordered by STARTSTATE descending; with a user they are ordered by AUTOPRIORITY
        /// descending.
        /// </summary>
        public IEnumerable<StateTransitionModel> GetAllManualTransitions(WFEntityType entityType, int? userNumber = null)
        {
            IEnumerable<StateTransitionModel> transitions = new StateTransitionModel[] { };
            var parms = new DynamicParameters();
            parms.Add($@"@userNumber", userNumber);
            // The LEFT JOIN looks for a PRIV resource row for this user whose URVALUE equals
            // MANUALPRIVS. StateAllowed is 0 only when the transition names a privilege and no
            // such row exists. A null or empty MANUALPRIVS always gives 1.
            var query = userNumber == null
                ? $@"SELECT * FROM STATETRANSITIONS WHERE OBJECTTYPE = '{WFEntityMappings.Map[entityType].Name}' AND TRANSMODE = 'M' ORDER BY STATETRANSITIONS.STARTSTATE DESC"
                : $@"SELECT STATETRANSITIONS.*, CASE WHEN NULLIF(STATETRANSITIONS.MANUALPRIVS,'') IS NOT NULL AND URESOURCE.UNUMBER IS NULL THEN 0 ELSE 1 END AS StateAllowed FROM STATETRANSITIONS LEFT JOIN URESOURCE ON STATETRANSITIONS.MANUALPRIVS = URESOURCE.URVALUE AND URESOURCE.URTYPE = 'PRIV' AND URESOURCE.UNUMBER = @userNumber WHERE OBJECTTYPE = '{WFEntityMappings.Map[entityType].Name}' AND TRANSMODE = 'M' ORDER BY STATETRANSITIONS.AUTOPRIORITY DESC";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                var queryResult = conn.Query<StateTransitionModel>(query, parms, buffered: true);
                if (queryResult != null) transitions = queryResult.ToArray();
            }
            return transitions;
        }

        /// <summary>
        /// Returns transitions starting at curState or at ANY_STATE, optionally only those ending
        /// at endState, highest AUTOPRIORITY first. The userNumber form adds StateAllowed in the
        /// same way as GetAllManualTransitions.
        /// </summary>
        public IEnumerable<StateTransitionModel> GetStateTransitions(WFEntityType entityType, StateModel curState, StateModel endState = null, int? userNumber = null)
        {
            IEnumerable<StateTransitionModel> transitions = new StateTransitionModel[] { };
            var parms = new DynamicParameters();
            parms.Add($@"@userNumber", userNumber);
            parms.Add($@"@curState", curState?.StateName);
            parms.Add($@"@endState", endState?.StateName);
            // A null state, an empty name or the text NULL all match transitions whose STARTSTATE
            // is null, empty or 'NULL'. Example: curState NEW with no endState gives (STARTSTATE =
            // @curState OR STARTSTATE='ANY_STATE').
            var curStateClause = (curState != null && !String.IsNullOrEmpty(curState.StateName) && curState.StateName != "NULL")
                ? $"STARTSTATE = @curState"
                : $"(NULLIF(STARTSTATE,'') IS NULL OR STARTSTATE = 'NULL')";
            var endStateClause = endState == null ? "" : $"AND ENDSTATE = @endState";
            var query = userNumber == null
                ? $@"SELECT * FROM STATETRANSITIONS WHERE OBJECTTYPE = '{WFEntityMappings.Map[entityType].Name}' AND ({curStateClause} OR STARTSTATE='ANY_STATE') {endStateClause} ORDER BY STATETRANSITIONS.AUTOPRIORITY DESC"
                : $@"SELECT STATETRANSITIONS.*, CASE WHEN NULLIF(STATETRANSITIONS.MANUALPRIVS,'') IS NOT NULL AND URESOURCE.UNUMBER IS NULL THEN 0 ELSE 1 END AS StateAllowed FROM STATETRANSITIONS LEFT JOIN URESOURCE ON STATETRANSITIONS.MANUALPRIVS = URESOURCE.URVALUE AND URESOURCE.URTYPE = 'PRIV' AND URESOURCE.UNUMBER = @userNumber WHERE OBJECTTYPE = '{WFEntityMappings.Map[entityType].Name}' AND ({curStateClause} OR STARTSTATE='ANY_STATE') {endStateClause} ORDER BY STATETRANSITIONS.AUTOPRIORITY DESC";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle) query = DatabaseUtils.ConvertToOracle(query);
                var queryResult = conn.Query<StateTransitionModel>(query, parms, buffered: true);
                if (queryResult != null) transitions = queryResult.ToArray();
            }
            return transitions;
        }
    }
}
