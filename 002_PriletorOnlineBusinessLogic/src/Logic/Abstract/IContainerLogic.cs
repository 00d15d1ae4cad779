/*
 * Declares one asynchronous read of container header sync information, optionally narrowed by a
 * modification date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models.ContainerModels;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IContainerLogic
    {
        Task<IEnumerable<ContainerHeaderModel>> GetContainerHeaderSyncInfoAsync(DateTime? modDate);
    }
}
