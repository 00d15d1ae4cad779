/*
 * Maps report-template rule names to checks; the only named rule, REPORTTEMPLATEAUTOAPPROVED,
 * returns false, as does every unknown name.
 */
namespace CalroTec.Logic.Rules
{
    class ReportTemplateRules
    {

        public bool CheckRule(string rule)
        {
            switch (rule)
            {
                case "REPORTTEMPLATEAUTOAPPROVED":
                    return ReportTemplateAutoApproved();
                default:
                    return false;
            }
        }

        private bool ReportTemplateAutoApproved()
        {
            return false;
        }
    }
}
