/*
 * Passes container header sync requests straight to IContainerQueries and adds no logic or state
 * of its own.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.ContainerModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class ContainerLogic : IContainerLogic
    {
        private readonly IContainerQueries _containerQueries;

        public ContainerLogic(IContainerQueries containerQueries)
        {
            _containerQueries = containerQueries;
        }

        /// <summary>
        /// modDate is forwarded as given, null included; the query decides what null selects.
        /// </summary>
        public async Task<IEnumerable<ContainerHeaderModel>> GetContainerHeaderSyncInfoAsync(DateTime? modDate)
        {
            return await _containerQueries.GetContainerHeaderSyncInfoAsync(modDate);
        }
    }
}
