/*
 * Exposes one operation that refreshes location codes over a given connection. It hands the update
 * date and the optional last update date unchanged to the location code queries, whose
 * UpdateAndClean call does all the work.
 */
namespace Priletor.Online.BusinessLogic.Logic.Implementation.Service
{
    using Common.DBConnection;

    using DirectQuery.DirectQueries.Abstract;

    using System;
    using Abstract.Service;

    public class LocListServiceLogic : ILocListServiceLogic
    {
        private readonly ILocationCodesQueries locationCodesQueries;

        public LocListServiceLogic(ILocationCodesQueries locationCodesQueries)
        {
            this.locationCodesQueries = locationCodesQueries;
        }

        public void Update(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            locationCodesQueries.UpdateAndClean(connectionInfo, updateDate, lastUpdateDate);
        }
    }
}
