// Stand-in for the BarTender print engine (Seagull.BarTender.Print): the results, messages and
// export options that the engine's calls take and give.
using System.Collections.Generic;

namespace Seagull.BarTender.Print
{
    public enum Result
    {
        Success,
        Failure
    }

    public class Message
    {
        public Message(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class Messages : List<Message>
    {
    }

    public class Resolution
    {
        public Resolution(int dpi)
        {
            Dpi = dpi;
        }

        public int Dpi { get; private set; }
    }

    public enum ImageType
    {
        Pdf
    }

    public enum ColorDepth
    {
        ColorDepth24bit
    }

    public enum OverwriteOptions
    {
        Overwrite,
        DoNotOverwrite
    }
}

namespace Seagull.BarTender.Print.Database
{
    public enum InputDataFile
    {
        Text
    }

    /// <summary>A data source of a label format; a text file's is named by FileName.</summary>
    public class DatabaseConnection
    {
        public InputDataFile Type { get; set; }

        public string FileName { get; set; }
    }
}
