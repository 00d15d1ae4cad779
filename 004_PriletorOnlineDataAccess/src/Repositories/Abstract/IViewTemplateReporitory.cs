/*
 * View templates, with a listing of accessible ones filtered by an optional modification time and
 * a single fetch by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IViewTemplateReporitory : IBaseRep<ViewTemplate>
    {
        Task<IEnumerable<ViewTemplate>> GetAccessibleAsync(DateTime? modified);
        Task<ViewTemplate> GetByIdAsync(int id);
    }
}
