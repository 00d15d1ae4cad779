/*
 * Routes a workflow rule check to the rule class for the entity type. Sample and QaQcBatch take
 * their single key value from keys, using the first key column mapped for that type. Every other
 * type goes to CustomRules with the full key dictionary.
 */
using CalroTec.DataAccess;
using CalroTec.Utils;
using CalroTec.Utils.Enums;
using CalroTec.Utils.Mappings;
using System.Collections.Generic;
using System.Linq;
using CalroTec.Models;

namespace CalroTec.Logic.Rules
{
    class WFRules
    {
        public bool CheckRule(ConnectionInfo connectionInfo, string rule, WFEntityType entityType,
            IDictionary<string, object> keys)
        {
            switch (entityType)
            {
                case WFEntityType.Sample:
                    var sampleRules = new SampleRules();
                    // The indexer throws if keys lacks the sample's first key column name, and
                    // ToString throws on a null value.
                    var sampno = keys[WFEntityMappings.MapEntityKeys[WFEntityType.Sample].First().Name].ToString();
                    return sampleRules.CheckRule(connectionInfo, rule, sampno);
                case WFEntityType.QaQcBatch:
                    var qaQcbatchRules = new QaQcBatchRules();
                    // Reads the batch name from the batch's first key column, so keys must
                    // contain a value under that name.
                    var batchName = keys[WFEntityMappings.MapEntityKeys[WFEntityType.QaQcBatch].First().Name].ToString();
                    return qaQcbatchRules.CheckRule(connectionInfo, rule, batchName);
            }

            var customRules = new CustomRules();
            return customRules.CheckRule(connectionInfo, rule, keys);
        }
    }
}
