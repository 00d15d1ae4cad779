/*
 * JSON round-trip helpers that turn EditAttachmentModel and AttachmentQueryModel into strings and
 * back with Json.NET, plus parsers that convert strings to nullable int or double. A null model
 * serializes to an empty string, and a null or empty string deserializes to null, so the missing
 * case round-trips.
 */
using Priletor.Online.Models;
using Newtonsoft.Json;
using Serilog;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class ExtensionEditAttachmentModel
    {
        #region EditAttachmentModel

        public static string Serialize(this EditAttachmentModel model)
        {
            if (model == null) return string.Empty;
            return JsonConvert.SerializeObject(model);
        }

        public static EditAttachmentModel DeserializeToAttachmentEdit(this string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Malformed JSON is not caught here, so a bad string throws from Json.NET, unlike the
            // query-model variant below.
            return JsonConvert.DeserializeObject<EditAttachmentModel>(id);
        }

        #endregion

        #region AttachmentQueryModel

        public static string Serialize(this AttachmentQueryModel model)
        {
            if (model == null) return string.Empty;
            return JsonConvert.SerializeObject(model);
        }

        public static AttachmentQueryModel DeserializeToAttachmentQueryModel(this string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            AttachmentQueryModel model = null;
            try
            {
                model = JsonConvert.DeserializeObject<AttachmentQueryModel>(id);
            }
            catch (JsonSerializationException ex)
            {
                // Only JsonSerializationException is caught; it is logged at debug level and the
                // caller gets null. Other Json.NET errors, such as a JsonReaderException for text
                // that is not JSON at all, still propagate.
                Log.Debug($"Error in DeserializeToAttachmentQueryModel: {ex}");
                return model;
            }

            return model;
        }

        #endregion

        #region Other

        /// <summary>
        /// Returns null for empty, non-numeric or out-of-range input. For example, "12" gives 12,
        /// while "12.5" and "99999999999" both give null.
        /// </summary>
        public static int? ConvertToInt32Safe(this string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            if (int.TryParse(value, out var converted))
            {
                return converted;
            }
            return null;
        }

        public static double? ConvertToDoubleSafe(this string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            // Parsing uses the current culture's number format, so the decimal separator that is
            // accepted depends on the thread culture.
            if (double.TryParse(value, out var converted))
            {
                return converted;
            }
            return null;
        }
        #endregion
    }
}
