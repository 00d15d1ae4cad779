// Stand-in for the BarTender print engine (Seagull.BarTender.Print): a label format opened by the
// engine. The format itself is not read. Exporting the print preview writes a blank one-page PDF
// under the file name asked for; printing fails with a message, as there is no printer here.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace Seagull.BarTender.Print
{
    public class LabelFormatDocument
    {
        public LabelFormatDocument()
        {
            DatabaseConnections = new List<Database.DatabaseConnection>();
            PrintSetup = new PrintSetup();
        }

        public List<Database.DatabaseConnection> DatabaseConnections { get; private set; }

        public PrintSetup PrintSetup { get; private set; }

        public Result Print(string printJobName, int waitForCompletionTimeout, out Messages messages)
        {
            messages = new Messages();
            messages.Add(new Message("No printer can be reached by this stand-in for the BarTender engine. Nothing was printed."));
            return Result.Failure;
        }

        public Result ExportPrintPreviewToFile(string directory, string fileName, ImageType imageType, ColorDepth colorDepth,
            Resolution resolution, Color backgroundColor, OverwriteOptions overwriteOptions, bool includeMargins, bool includeBorder,
            out Messages messages)
        {
            messages = new Messages();
            string path = Path.Combine(directory, fileName);
            if (File.Exists(path) && overwriteOptions != OverwriteOptions.Overwrite)
            {
                messages.Add(new Message("The file " + path + " already exists."));
                return Result.Failure;
            }
            File.WriteAllBytes(path, BlankPdfPage());
            return Result.Success;
        }

        /// <summary>
        /// A PDF of one empty 4 x 2 inch page, with the cross-reference offsets it needs.
        /// </summary>
        private static byte[] BlankPdfPage()
        {
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 288 144] /Resources << >> >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }

    public class PrintSetup
    {
        public bool EnablePrompting { get; set; }
    }
}
