/*
 * Defines spec field shapes at three levels. A value record is tied to an object by ObjectId and
 * ObjectType. A form prompt group is extended by a database row that adds a field name and number.
 * A flat layout definition describes one form field.
 */
using System;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Represent sample's specfield.It can be assigned to any sample's entities.
    /// </summary>
    public class SpecFieldModel
    {
        public string ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string FieldName { get; set; }

        public int FormNo { get; set; }

        public string FormName { get; set; }

        public int FieldNumber { get; set; }

        public string FieldValue { get; set; }

        public string FieldPrompt { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedUser { get; set; }

        public string FldType { get; set; }

        public string FldOther { get; set; }
    }

    /// <summary>
    /// Represent specfield group
    /// </summary>
    public class SpecFieldGroupModel
    {
        public string FormName { get; set; }

        public string Prompt { get; set; }

        public int PromptNo { get; set; }
    }

    /// <summary>
    /// Adds field identity to the group's form name and prompt. FieldNumber here and PromptNo in
    /// the base are separate integers with no link enforced between them.
    /// </summary>
    public class SpecFieldDbModel : SpecFieldGroupModel
    {
        public string FieldName { get; set; }

        public int FieldNumber { get; set; }
    }

    public class SpecFieldDefModel
    {
        public string SInfoFrm { get; set; }
        public int FieldNum { get; set; }
        public string FldPrompt { get; set; }
        public string FldType { get; set; }
        public int FldMaxChars { get; set; }
        public int FldTop { get; set; }
        public int FldLeft { get; set; }
        public int FldFontSize { get; set; }
        public int FldFontColor { get; set; }
        /// <summary>
        /// Stored as an int rather than a bool, so the required flag is whatever number the source
        /// holds.
        /// </summary>
        public int FldRequired { get; set; }
        public string FldFontName { get; set; }
        public int CtlLength { get; set; }
        public string FldOther { get; set; }
        public int TabOrder { get; set; }
        public string SIFldName { get; set; }
    }
}
