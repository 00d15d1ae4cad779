/*
 * Registers the interface-to-implementation bindings that NinjectKernel loads when it builds its
 * StandardKernel, so every NinjectKernel.Get<T> call is resolved from this list. The bindings
 * cover the connection and context factories, the direct-query classes, and the service logic and
 * repository classes. Any interface not bound here cannot be resolved through the kernel.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.BusinessLogic.Logic;
using Priletor.Online.BusinessLogic.Logic.Implementation;
using Priletor.Online.BusinessLogic.Logic.Implementation.Service;
using Priletor.Online.DataAccess.Repositories;
using Priletor.Online.DataAccess.Repositories.Abstract.Service;
using Priletor.Online.DataAccess.Repositories.SqlRepositories.Service;
using Ninject.Modules;

namespace Priletor.Online.Data.Service.DI
{
    /// <summary>
    /// Ninject module with the service's bindings
    /// </summary>
    public class NinjectRegistrations : NinjectModule
    {
        /// <summary>
        /// Ninject calls this once, when the module is passed to the StandardKernel constructor.
        /// Bindings with no scope give a new instance on each resolution.
        /// </summary>
        public override void Load()
        {
            Bind<IConnectionFactory>().To<ConnectionFactory>();
            // Thread scope means resolutions on the same thread share one ContextFactory, while
            // scheduled jobs and requests running on other threads each get their own.
            Bind<IContextFactory>().To<ContextFactory>().InThreadScope();

            #region DirectQueries

            // Query classes are transient, so each consumer that depends on one gets a fresh
            // instance.
            Bind<IDepartmentQueries>().To<DepartmentQueries>();
            Bind<ILocationCodesQueries>().To<LocationCodesQueries>();
            Bind<IUserGroupServiceQueries>().To<UserGroupServiceQueries>();
            Bind<ISampleQueries>().To<SampleQueries>();
            Bind<IUserFieldsQueries>().To<UserFieldsQueries>();
            Bind<ITopViewedQueries>().To<TopViewedQueries>();
            Bind<ILastViewedQueries>().To<LastViewedQueries>();
            Bind<IAnalysisQueries>().To<AnalysisQueries>();
            Bind<ISecurityLogQueries>().To<SecurityLogQueries>();
            Bind<IServiceQueries>().To<ServiceQueries>();
            Bind<IEventLogQueries>().To<EventLogQueries>();
            Bind<ISampleLoginQueries>().To<SampleLoginQueries>();

            #endregion

            #region ServiceLogic
            Bind<IDepartmentLogic>().To<DepartmentLogic>();
            Bind<ILocListServiceLogic>().To<LocListServiceLogic>();
            Bind<IUserGroupAggregateLogic>().To<UserGroupAggregateLogic>();
            Bind<ISampleServiceLogic>().To<SampleServiceLogic>();
            // Repository interfaces are bound alongside the logic classes so that logic
            // constructors needing them can be resolved.
            Bind<IPageFieldServiceRepository>().To<PageFieldServiceRepository>();
            Bind<IFieldServiceRepository>().To<FieldServiceRepository>();
            Bind<IPageServiceRepository>().To<PageServiceRepository>();
            Bind<IPageSettingServiceLogic>().To<PageSettingServiceLogic>();
            Bind<ITopViewedLogic>().To<TopViewedLogic>();
            Bind<ILastViewedLogic>().To<LastViewedLogic>();
            Bind<IAnalysisServiceLogic>().To<AnalysisServiceLogic>();

            // These bindings share the same transient scope as those above.
            Bind<ISecurityServiceLogLogic>().To<SecurityServiceLogLogic>();
            Bind<IServiceLogic>().To<ServiceLogic>();
            Bind<IEventLogLogic>().To<EventLogLogic>();
            Bind<IPreLoginGroupLogic>().To<PreLoginGroupLogic>();

            #endregion
        }
    }
}
