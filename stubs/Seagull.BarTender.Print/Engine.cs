// Stand-in for the BarTender print engine (Seagull.BarTender.Print): Engine, the host program that
// opens label formats. BarTender cannot be had here; this lets the project's code run through it.
using System;

namespace Seagull.BarTender.Print
{
    public class Engine : IDisposable
    {
        public Engine(bool startupEngine)
        {
            Documents = new Documents();
        }

        public Documents Documents { get; private set; }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }

    public class Documents
    {
        /// <summary>
        /// Opens the label format file; a missing file throws FileNotFoundException.
        /// </summary>
        public LabelFormatDocument Open(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
                throw new System.IO.FileNotFoundException("The label format file was not found.", fileName);
            return new LabelFormatDocument();
        }
    }
}
