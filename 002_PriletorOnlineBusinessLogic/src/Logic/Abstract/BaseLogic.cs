/*
 * Abstract base for logic classes over a BaseModel type T. It holds the application context and a
 * repository for T; subclasses receive both through the constructor and use them through the
 * protected properties.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public abstract class BaseLogic<T> where T : BaseModel
    {
        protected IApplicationContext ApplicationContext { get; set; }
        protected IBaseRepository<T> Repository { get; set; }

        public BaseLogic(
            IApplicationContext appContext,
            IBaseRepository<T> repository)
        {
            ApplicationContext = appContext;
            Repository = repository;
        }
    }
}
