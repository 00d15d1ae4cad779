/*
 * Declares two CompareCulture choices, En_US and Locale, for other code to pass around.
 */
namespace JalvoNix
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum CompareCulture
    {
        /// <summary>
        /// En_US is 0, so a default CompareCulture is En_US; Locale is 1.
        /// </summary>
        En_US,
        Locale
    };
}
