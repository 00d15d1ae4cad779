namespace CalroTec.Utils.Enums
{
    /// <summary>
    /// The underlying values are character codes, so (char)option gives 'C' or 'S'. The default
    /// value 0 matches neither member.
    /// </summary>
    public enum DueDateOption
    {
        /// <summary>
        /// Based on collection date
        /// </summary>
        Collected = 'C',

        /// <summary>
        /// Based on submission date
        /// </summary>
        Submitted = 'S',
    }
}
