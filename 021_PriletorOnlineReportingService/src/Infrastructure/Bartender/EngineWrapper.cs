/*
 * Wraps a BarTender print engine to turn a label format file and a text data file into either a
 * print job or a single PDF. GenerateLabels chooses the route from the flag set at construction.
 * Both routes open the format through LabelFormatDocumentCreate, which starts the shared engine on
 * first use and points it at the data file. Failed opens, prints and exports are logged at Debug
 * and raised as ThirdPartyIssueException. Dispose stops and releases the engine only if one was
 * started.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Reporting.Service.Infrastructure.Priletor.Online.Reporting.Service.Infrastructure;
using Serilog;
using Seagull.BarTender.Print;

namespace Priletor.Online.Reporting.Service.Infrastructure.Bartender
{
    public class EngineWrapper : IDisposable
    {
        /// <summary>
        /// The route is fixed for the life of the instance; no engine is started here, only on
        /// first use of BtEngine.
        /// </summary>
        public EngineWrapper(bool directPrinting = false)
        {
            _directPrinting = directPrinting;
        }

        /// <summary>
        /// Gets the Print Engine.
        /// AppIdle blocks until the Print Engine is done.
        /// Be sure to call engine.Stop(true) when you are done.
        /// </summary>
        protected Engine BtEngine
        {
            get
            {
                // The engine is created once, then reused for every document this wrapper opens.
                if (m_engine == null)
                {
                    //True for waiting until app's idle.
                    m_engine = new Engine(true);
                }
                return m_engine;
            }
        }
 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
 
        protected virtual void Dispose(bool disposing)
        {
            // There is nothing to stop when no document was ever opened, because only BtEngine
            // creates the engine.
            if (m_engine != null)
            {
                //Stop notifications from the Engine (AppIdle stops blocking).
                m_engine.Stop();
                m_engine.Dispose();
            }
        }
 
        /// <summary>
        /// Generate the label using Bartender.
        /// Get the data from the sample text file and print automatically or
        /// save to print preview file.
        /// </summary>
        public void GenerateLabels(
            string labelFormatDocumentPath,
            string dataPath,
            string saveToPath,
            string fileName)
        {
            // On the printing route saveToPath is unused, and fileName is handed to Print instead.
            if (_directPrinting)
            {
                Log.Information($"Report to printers started. DataPath: {dataPath}, fileName: {fileName}, labelFormatDocumentPath: {labelFormatDocumentPath}.");
                
                // Printing waits for the print job, so a failure reaches the caller as the
                // preview's does.
                var argument = new PrintArgs(fileName, labelFormatDocumentPath, dataPath);
                // PrintWork has the shape of a DoWork handler, so the arguments travel in
                // DoWorkEventArgs, but it runs here on the calling thread.
                PrintWork(this, new DoWorkEventArgs(argument));
            }
            else
            {
                Log.Information($"Report to file started. DataPath: {dataPath}, saveToPath: {saveToPath}, fileName: {fileName}, labelFormatDocumentPath: {labelFormatDocumentPath}.");
                GeneratePdfLabel(saveToPath, fileName, labelFormatDocumentPath, dataPath);
            }
        }

        private LabelFormatDocument LabelFormatDocumentCreate(string labelFormatDocumentPath, string dataPath)
        {
            LabelFormatDocument labelFormatDocument = null;
            try
            {
                // Opening goes through BtEngine, which starts the engine on the first call.
                labelFormatDocument = BtEngine.Documents.Open(labelFormatDocumentPath);

                if (labelFormatDocument == null)
                {
                    throw new ThirdPartyIssueException($"Labels format file is not loaded properly ({labelFormatDocumentPath}).");
                }

                // Set up database connection
                foreach (var databaseConnection in labelFormatDocument.DatabaseConnections)
                {
                    // Only text-file connections are redirected to dataPath; connections of any
                    // other type keep what the format file stores.
                    if (databaseConnection.Type == Seagull.BarTender.Print.Database.InputDataFile.Text)
                    {
                        databaseConnection.FileName = dataPath;
                    }
                }

                // Disable printing dialog prompting during printing
                labelFormatDocument.PrintSetup.EnablePrompting = false;
            }
            catch (ThirdPartyIssueException ex)
            {
                // The null-open error raised above is logged by message only and rethrown
                // unchanged.
                Log.Debug(ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the full exception text and rethrown as is.
                Log.Debug("Can not open file " + labelFormatDocumentPath + " - " + ex.ToString());
                throw;
            }
            return labelFormatDocument;
        }

        /// <summary>
        /// Worker for printing on blank paper
        /// </summary>
        private void PrintWork(object sender, DoWorkEventArgs e)
        {
            var args = (PrintArgs)e.Argument;
            // A null argument returns without printing and without raising an error.
            if (args == null)
            {
                return;
            }

            var labelFormatDocumentPath = args.LabelFormatDocumentPath;
            var dataPath = args.DataPath;
            var fileName = args.FileName;

            var labelFormatDocument = LabelFormatDocumentCreate(labelFormatDocumentPath, dataPath);

            Result printResult = Result.Failure;
            var btMessages = new Messages();
            try
            {
                // The library fills btMessages through the out parameter; fileName is the first
                // argument and 30000 the timeout.
                printResult = labelFormatDocument.Print(fileName, 30000, out btMessages);
            }
            catch (Exception ex)
            {
                Log.Debug("Can not print preview " + ex.ToString());
                // The original exception only reaches the log; the caller gets a new exception
                // with a fixed message.
                throw new ThirdPartyIssueException("Can not print preview");
            }

            if (printResult != Result.Success)
            {
                // A result other than Success with no messages still raises an error, so the
                // caller always sees the failure.
                if (!btMessages.Any())
                {
                    throw new ThirdPartyIssueException($"Report printing failed without messages from third party library.");
                }

                // MessagesEqualityComparer removes duplicate messages. Each text is then split on
                // periods with empty pieces removed, and the last piece is dropped when there is
                // more than one. For example, "Printer offline. Retry later." keeps only "Printer
                // offline", while a text with no period is kept whole.
                var resultMessage = string.Join(
                    ", ",
                    btMessages
                        .Distinct(new MessagesEqualityComparer())
                        .Select(x => x.Text.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries))
                        .Select(
                            m => string.Join(
                                ". ",
                                m.Take(m.Length > 1 ? m.Length - 1 : 1).ToList())));

                Log.Debug($"Report printing failed. {printResult}");
                Log.Debug($"Report printing failed. Messages: {resultMessage}");
                throw new ThirdPartyIssueException($"Report printing failed: {resultMessage}");
            }
        }

        /// <summary>
        /// Exports the print preview as PDF into saveToPath, then merges the files it produced back
        /// into one file named fileName.
        /// </summary>
        private void GeneratePdfLabel(string saveToPath, string fileName, string labelFormatDocumentPath, string dataPath)
        {
            Result printResult = Result.Failure;
            var btMessages = new Messages();

            var labelFormatDocument = LabelFormatDocumentCreate(labelFormatDocumentPath, dataPath);
            //Export to PDF
            try
            {
                // The export uses resolution 300, 24-bit colour and a white background, and it
                // overwrites an existing file of the same name.
                var pdfResolution = new Seagull.BarTender.Print.Resolution(300);
                printResult = labelFormatDocument.ExportPrintPreviewToFile(
                          saveToPath,
                          fileName,
                          ImageType.Pdf,
                          ColorDepth.ColorDepth24bit,
                          pdfResolution,
                          Color.White,
                          OverwriteOptions.Overwrite,
                          true,
                          true,
                          out btMessages);
            }
            catch (Exception ex)
            {
                Log.Debug("Can not export print preview to file" + ex.ToString());
                throw new ThirdPartyIssueException("Can not export print preview to file");
            }

            if (printResult == Result.Success)
            {
                //if there are multiple pages, bartender will give extra files within the directory,
                //we are going to merge it into 1 file.
                var files = new DirectoryInfo(saveToPath)
                    .GetFiles(fileName.Replace(".pdf", "") + "*.pdf");

                // The search pattern is fileName with every ".pdf" removed, followed by "*.pdf".
                // So "label.pdf" matches "label.pdf" itself and every other file in the folder
                // that starts with "label". When nothing matches, no merged file is written.
                if (files.Length >= 1)
                {
                    var document = new PdfSharp.Pdf.PdfDocument();
                    try
                    {
                        // Pages are appended in the order in which GetFiles returns the files.
                        foreach (FileInfo file in files)
                        {
                            var inputDocument =
                                PdfSharp.Pdf.IO.PdfReader.Open(file.FullName, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);

                            int count = inputDocument.PageCount;
                            for (int idx = 0; idx < count; idx++)
                            {
                                PdfSharp.Pdf.PdfPage page = inputDocument.Pages[idx];
                                document.AddPage(page);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure is only logged, and it ends the merge at that file; pages
                        // added before it stay in the document.
                        Log.Debug("Cannot open file(s):" + ex.ToString());
                    }
                    try
                    {
                        // Every matched file is deleted, the primary export included, so the save
                        // below writes the merged result under the same name.
                        foreach (FileInfo file in files)
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Cannot delete file:" + ex.ToString());
                    }

                    document.Save(saveToPath + "\\" + fileName);
                }

                Log.Verbose("Success");
            }
            else
            {
                // Same rule as in PrintWork: a failure with no messages still raises a generic
                // error.
                if (!btMessages.Any())
                {
                    throw new ThirdPartyIssueException($"Report generation failed without messages from third party library.");
                }

                // Messages are trimmed here the same way as in PrintWork before they go into the
                // exception text.
                var resultMessage = string.Join(
                    ", ",
                    btMessages
                        .Distinct(new MessagesEqualityComparer())
                        .Select(x => x.Text.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries))
                        .Select(
                            m => string.Join(
                                ". ",
                                m.Take(m.Length > 1 ? m.Length - 1 : 1).ToList())));

                Log.Debug($"Report generation failed. {printResult}");
                Log.Debug($"Report generation failed. Messages: {resultMessage}");
                throw new ThirdPartyIssueException($"Report generation failed: {resultMessage}");
            }
        }

        /// <summary>
        /// This stays null until BtEngine is first read; Dispose acts on it only once it has been
        /// set.
        /// </summary>
        private Engine m_engine;
        /// <summary>
        /// This selects the route in GenerateLabels and is assigned only by the constructor.
        /// </summary>
        private bool _directPrinting = false;

    }
}
