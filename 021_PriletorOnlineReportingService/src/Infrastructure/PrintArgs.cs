namespace Priletor.Online.Reporting.Service.Infrastructure.Priletor.Online.Reporting.Service.Infrastructure
{
    /// <summary>
    /// What the printing worker of EngineWrapper needs: the print job name, the label format and
    /// its data file.
    /// </summary>
    public class PrintArgs
    {
        public PrintArgs(string fileName, string labelFormatDocumentPath, string dataPath)
        {
            FileName = fileName;
            LabelFormatDocumentPath = labelFormatDocumentPath;
            DataPath = dataPath;
        }

        public string FileName { get; private set; }

        public string LabelFormatDocumentPath { get; private set; }

        public string DataPath { get; private set; }
    }
}
