/*
 * Sixteen internal entity kinds with implicit values from zero; Sample is 0 and ChemInventoryLabel
 * is 15.
 */
namespace CalroTec.Utils.Enums
{
    enum WFEntityType
    {
        Sample,
        SampleAnalysis,
        Analysis,
        LocationCode,
        QaQcBatch,
        QaQcTemplate,
        SIForm,
        NGIIConfig,
        Interface,
        ReportTemplate,
        WebExpReportTemplate,
        WebSampleReceiptTemplate,
        Label,
        EWorksheet,
        EWorksheetTemplate,
        ChemInventoryLabel
    }
}
