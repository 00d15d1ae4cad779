using System;

namespace Priletor.Online.Models
{
    public class DocReferenceModel
    {
        /// <summary>
        /// Reference object name, aka sample id, analysis code, origin id, etc.
        /// </summary>
        public string RefName { get; set; }

        /// <summary>
        /// Sample, test method, origin, result ..., all the application entity types.
        /// It is used to get a right icon for the banner on the client
        /// </summary>
        public string RefType { get; set; }

        /// <summary>
        /// Audit trail create date
        /// </summary>
        public DateTime CreateDate { get; set; }

        public string Reference { get; set; }

        public string RefTitle { get; set; }

        public string Remarks { get; set; }

        public string CreateInit { get; set; }

        public string CreateName { get; set; }

        /// <summary>
        /// Hsec is an int here but a long on InstrumentModel and the audit trail models, so moving
        /// a value between them needs a cast.
        /// </summary>
        public int Hsec { get; set; }
    }
}
