using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models
{
    /// <summary>
    /// One validation error of a saved entity. The keys name the entity, for example the analysis
    /// code and the sample id, and follow the entity type in Name, separated by '|', so "Analysis"
    /// with keys PH and S1 gives "Analysis|PH|S1".
    /// </summary>
    public class EntityValidationModel
    {
        public EntityValidationModel(EntityType entityType, string message, params object[] keys)
        {
            EntityType = entityType;
            Message = message;
            Keys = keys ?? new object[0];
            Name = string.Join("|", new object[] { entityType.GetTitle() }.Concat(Keys));
        }

        public EntityType EntityType { get; }

        public string Message { get; }

        public object[] Keys { get; }

        public string Name { get; protected set; }
    }
}
