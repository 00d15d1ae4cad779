/*
 * Event data with two flags, both false until set: cancel pressed and record saved.
 */
using System;

namespace LWPlatform
{
    public class LWLicenseSetupUserControlEventArgs : EventArgs
    {
        public LWLicenseSetupUserControlEventArgs()
        {

        }

        public bool IsCancelPressed { get; set; }
        public bool IsRecordSaved { get; set; }
    }
}
