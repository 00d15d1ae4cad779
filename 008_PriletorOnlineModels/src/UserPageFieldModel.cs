using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Field shown on a user's page layout, either a desktop field or a user field.
    /// </summary>
    public class UserPageFieldModel
    {
        public string FieldName { get; set; }

        public string DisplayMode { get; set; }

        public bool IsUserField { get; set; }

        public string UserFieldName { get; set; }

        public int PageFieldId { get; set; }

        public int OrderNumber { get; set; }

        // used in the fieldset page
        public string FriendlyFieldName { get; set; }

        // used for fieldset pages, indicates whether the fieldname is desktopfieldname, else it is a userfieldname
        public bool IsDesktopFieldName { get; set; }

        public string DataType { get; set; }
    }
}
