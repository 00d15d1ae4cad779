/*
 * Builds the special-field groups a user can choose from for a log batch type. It first takes the
 * groups whose prompts the batch configuration defines. When that configuration allows it, it adds
 * further groups read through ISpecialFieldsQueries. Lookups of field definitions go straight
 * through to that query interface.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SpecialFieldsLogic : ISpecialFieldsLogic
    {
        private readonly ISpecialFieldsQueries _specialFieldsQueries;
        private readonly IBatchLogic _batchLogic;

        public SpecialFieldsLogic(
            ISpecialFieldsQueries specialFieldsQueries, 
            IBatchLogic batchLogic)
        {
            _specialFieldsQueries = specialFieldsQueries;
            _batchLogic = batchLogic;
        }

        public async Task<IEnumerable<SpecFieldGroupModel>> GetSFGroups(IEnumerable<string> excludedNames, string logBatchType)
        {
            var groupsOfChoice = new List<SpecFieldGroupModel>();

            var batchCfg = await _batchLogic.GetLogBatchConfiguration(logBatchType);
            // A missing configuration or setting counts as false. Any text other than true or
            // false, in any letter case, makes bool.Parse throw FormatException.
            var allowUnfound = bool.Parse(batchCfg?.AllowUnspecifiedSpecialInfos ?? "false");
            // This query is deferred, so it runs again and builds new models each time it is
            // enumerated below. A null excludedNames excludes nothing. A null configuration or
            // prompt list leaves this null.
            var groupsToChooseFrom = batchCfg?.SpecInfoPrompts?
                .Where(specConfig => excludedNames == null || !excludedNames.Contains(specConfig.SiFormId))
                .Select(specConfig => new SpecFieldGroupModel
                {
                    FormName = specConfig.SiFormId,
                    Prompt = specConfig.Prompt
                });

            if (groupsToChooseFrom != null && groupsToChooseFrom.Any())
                groupsOfChoice.AddRange(groupsToChooseFrom);

            if (allowUnfound)
            {
                // The configured names are excluded from the database query so that no group is
                // listed twice. For example, prompts A and B with B excluded give A here, and the
                // query then excludes A and B.
                var excludedSfGroupNames = groupsToChooseFrom?
                    .Select(x => x.FormName)
                    .ToList() ?? new List<string>();

                if (excludedNames != null)
                    excludedSfGroupNames.AddRange(excludedNames);
                var sfGroupsOutOfList = await _specialFieldsQueries.GetSfGroups(excludedSfGroupNames);

                // Database groups follow the configured ones in the result.
                groupsOfChoice.AddRange(sfGroupsOutOfList);
            }

            return groupsOfChoice;
        }

        public async Task<IEnumerable<SpecFieldDbModel>> GetDefinedSpecFields(IEnumerable<string> specFieldsGroupNames)
        {
            return await _specialFieldsQueries.GetDefinedSpecFields(specFieldsGroupNames);
        }
    }
}
