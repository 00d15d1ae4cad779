using System;
using System.Linq;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Shorten fileName to fit up to 260 characters with '~.' in the end before fileExtension
        /// </summary>
        /// <param name="fileName">fileName with extension to be shortened</param>
        /// <param name="folderPathLength">length of the folder path the file is stored in</param>
        /// <returns>transformed fileName to fit up to 260 chars in total with folderPath, ex:  veryLongFileName10~.txt</returns>
        public static string FileNameShortener(this string fileName, int folderPathLength)
        {
            // Null or empty names are rejected before splitting, which would otherwise have
            // nothing to take.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name cant be empty.");
            }

            // A name with no dot splits to itself, so it is treated as having no extension.
            var fileExtension = fileName.Split(new [] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last();
            if (fileExtension.Equals(fileName))
            {
                fileExtension = string.Empty;
            }


            // Eight fixed characters are reserved next to the extension, e.g. "txt" gives 11.
            var staticCharsCount = 8 + fileExtension.Length;
            
            if (folderPathLength + staticCharsCount > 260 || folderPathLength < 0)
            {
                throw new ArgumentException("Folder path length has wrong value.");
            }


            // Example: name 100, folder 150 gives 252, under 260, so it is returned unchanged.
            if (fileName.Length + folderPathLength + 2 < 260)
            {
                return fileName;
            }

            // Example: folder 200, "txt": cut to 260-200-11 = 49 characters, then "~.txt"
            // appended.
            fileName = fileName.Remove(260 - folderPathLength - staticCharsCount);
            return fileName + "~." + fileExtension;
        }
    }
}
