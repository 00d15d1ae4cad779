/*
 * Pages whose layout can be customised, numbered 0x0 to 0xe (0 to 14), each with a lower-case,
 * hyphenated Title key. Analysis and sample templates each have details, mobile and tablet
 * variants, and sample also has a login variant. The four result templates are named bottle,
 * multi, narrative and single, matching AnalysisType's kinds other than Groups and None by name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum CustomizablePage
    {
        [Title("explorer")]Explorer = 0x0,
        [Title("wqmanager-sample")]WqManagerSample = 0x1,
        [Title("wqmanager-analysis")]WqManagerAnalysis = 0x2,
        [Title("template-analysis-details")]TemplateAnalysisDetails = 0x3,
        [Title("template-analysis-mobile")]TemplateAnalysisMobile = 0x4,
        [Title("template-analysis-tablet")]TemplateAnalysisTablet = 0x5,
        [Title("template-sample-details")]TemplateSampleDetails = 0x6,
        [Title("template-sample-mobile")]TemplateSampleMobile = 0x7,
        [Title("template-sample-tablet")]TemplateSampleTablet = 0x8,
        [Title("template-sample-login")]TemplateSampleLogin = 0x9,
        [Title("template-result-bottle")]TemplateResultBottle = 0xa,
        [Title("template-result-multi")]TemplateResultMulti = 0xb,
        [Title("template-result-narrative")]TemplateResultNarrative = 0xc,
        [Title("template-result-single")]TemplateResultSingle = 0xd,
        [Title("validate-samples")]ValidateSamples = 0xe
    }
}
