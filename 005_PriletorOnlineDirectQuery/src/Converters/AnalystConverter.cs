/*
 * Maps an AnalystQueryModel onto an AnalystModel as an extension method, copying seven properties
 * one to one; a null input yields null instead of throwing.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.Converters
{
    public static class AnalystConverter
    {
        public static AnalystModel ToModel(this AnalystQueryModel queryModel)
        {
            // Null passes straight through, so callers can convert optional results without
            // checking first.
            if (queryModel == null)
            {
                return null;
            }

            return new AnalystModel
            {
                CurrentState = queryModel.CurrentState,
                CurrentStateIsActive = queryModel.CurrentStateIsActive,
                DefaultPhoto = queryModel.DefaultPhoto,
                Id = queryModel.Id,
                Initials = queryModel.Initials,
                Name = queryModel.Name,
                Path = queryModel.Path
            };
        }
    }
}
