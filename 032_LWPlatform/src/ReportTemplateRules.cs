/*
 * Report template rule that always answers false for auto-approval.
 */
using static LWPlatform.Error;

namespace LWPlatform
{
    public class ReportTemplateRules
    {
        public bool ReportTemplateAutoApproved()
        {
            return false;
        }
    }
}
