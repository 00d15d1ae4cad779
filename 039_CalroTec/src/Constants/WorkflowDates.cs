using System;

namespace CalroTec.Constants
{
    /// <summary>
    /// Stored dates equal to this value mean "no date", so check against it instead of null.
    /// </summary>
    public static class WorkflowDates
    {
        /// <summary>
        /// Default DateTime in PrileTor. Represents a NULL date.
        /// </summary>
        public static readonly DateTime LegacyDefaultDate = new DateTime(1899, 12, 30);
    }
}
