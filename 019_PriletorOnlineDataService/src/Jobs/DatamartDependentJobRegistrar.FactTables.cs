/*
 * Registers the datamart-related jobs of one database onto a FluentScheduler registry, but only
 * when the service logic reports fact data. The jobs are a dictionary sequence job, the clustered
 * job, one UpdateFactTablesJob per fact in FactName order, and a completion job that receives
 * those fact names in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentScheduler;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;

namespace Priletor.Online.Data.Service.Jobs
{
    public class DatamartDependentJobRegistrar
    {
        public static void Register(Registry registry, DatabaseInfo databaseInfo)
        {
            try
            {
                var connectionInfo = new ConnectionInfo(databaseInfo);
                var serviceLogic = NinjectKernel.Get<IServiceLogic>();
                var datamarts = serviceLogic.GetFactData(connectionInfo);

                // A database without facts gets none of these jobs.
                if (!datamarts.Any())
                {
                    return;
                }

                new UpdateDictionarySequenceNumbersJob(databaseInfo).RegisterOneself(registry);

                var clusteredJob = new ClusteredJob(databaseInfo);
                clusteredJob.RegisterOneself(registry);

                var previousDatamartJobName = clusteredJob.FirstJobName;
                var jobNames = new List<string>();
                foreach (var datamart in datamarts.OrderBy(datamart => datamart.FactName))
                {
                    // Each fact-table job is constructed with the clustered job's FirstJobName.
                    new UpdateFactTablesJob(datamart, databaseInfo, previousDatamartJobName).RegisterOneself(registry);
                    jobNames.Add(datamart.FactName);
                }

                new BuildFactTablesCompleteJob(databaseInfo, jobNames).RegisterOneself(registry);
            }
            catch(Exception ex)
            {
                // Any failure, including an unreachable datamart, is logged and ends registration
                // for this database only. Jobs already added to the registry before the failure
                // stay scheduled.
                Serilog.Log.Error($"Datamart is seems to be not available on {databaseInfo.DatabaseName} database");
                Serilog.Log.Debug(ex.ToString());
            }
        }
    }
}
