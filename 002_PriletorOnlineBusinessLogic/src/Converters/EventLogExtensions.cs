/*
 * Fills an EventLogModel with a name, type, level, assembly version and optional JSON description.
 * The three overloads chain: each calls the shorter one and then overrides its defaults. Each
 * overload creates a model when given null.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.EventLogModels;
using Newtonsoft.Json;
using System.Reflection;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class EventLogExtensions
    {
        public static EventLogModel PopulateModel(this EventLogModel model, string name)
        {
            if (model == null)
                model = new EventLogModel();

            model.Name = name;
            model.EventType = EventType.NotAssigned;
            model.EventLevel = EventLevel.Information;
            // This reads the version of the assembly holding this code, not the caller's.
            model.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            return model;
        }
        public static EventLogModel PopulateModel(this EventLogModel model, string name, EventType eventType, EventLevel eventLevel)
        {
            // The inner call's return value is ignored, so without this check a null model would
            // make the next lines throw.
            if (model == null) 
                model = new EventLogModel();

            PopulateModel(model, name);
            model.EventType = eventType;
            model.EventLevel = eventLevel;

            return model;
        }
        public static EventLogModel PopulateModel(this EventLogModel model, string name, EventType eventType, EventLevel eventLevel, object description)
        {
            if (model == null)
                model = new EventLogModel();

            PopulateModel(model, name, eventType, eventLevel);
            // A null description keeps any existing Description. Otherwise the value is serialized
            // to JSON, so a plain string is stored quoted.
            if (description != null)
                model.Description = JsonConvert.SerializeObject(description);

            return model;
        }
    }
}
