using System;
using System.IO;
using System.Windows.Forms;

namespace JalvoNix
{
    /// <summary>
    /// Opens the compiled help file at a topic of LWHelpMapEnumerator (the enum values are the
    /// help topic ids).
    /// </summary>
    public static class LWHelpIntegrator
    {
        /// <summary>
        /// The help file; by default the .chm of the running program, beside it.
        /// </summary>
        public static string HelpFile = Path.ChangeExtension(Application.ExecutablePath, ".chm");

        public static void ShowHelp(IntPtr ownerHandle, LWHelpMapEnumerator topic)
        {
            if (!File.Exists(HelpFile))
            {
                MessageBox.Show("Help file not found: " + HelpFile, "PRILETOR - Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Help.ShowHelp(Control.FromHandle(ownerHandle), HelpFile, HelpNavigator.TopicId, ((int)topic).ToString());
        }
    }
}
