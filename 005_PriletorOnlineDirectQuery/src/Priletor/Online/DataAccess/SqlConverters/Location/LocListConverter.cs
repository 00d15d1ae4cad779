/*
 * Maps a location code entity onto the model used for location lists by copying its code and
 * description, and turns a null entity into a null model.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Location
{
    public static class LocListConverter
    {
        public static LocListModel ToModel(this LocationCodeModel entity)
        {
            LocListModel model = null;

            if (entity != null)
            {
                model = new LocListModel()
                {
                    LocCode = entity.LocationCode,
                    Description = entity.Description
                };
            }

            return model;
        }
    }
}
