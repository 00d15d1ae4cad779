/*
 * Represents one numbered comment as COMMENTNUMB and VALUE attributes, reused by the comment lists
 * of AssignedAnalysis and ComponentResult.
 */
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    public class Comment
    {
        [XmlAttribute(AttributeName ="COMMENTNUMB")]
        public int CommentNumber { get; set; }

        [XmlAttribute(AttributeName = "VALUE")]
        public string TheComment { get; set; }
    }
}
