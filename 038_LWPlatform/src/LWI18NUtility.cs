/*
 * Scans a text file line by line and collects each non-empty text found between a pair of double
 * quotes, skipping lines that start with //. It then appends each text, together with the number
 * of the line it came from, to a report file named from FileName on drive D. All the work happens
 * inside the constructor, and nothing is kept in the object afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Collections;

namespace LWPlatform
{
    public class LWI18NUtility
    {
        /// <summary>
        /// Holds the reader only while the constructor's using block runs; the reader is disposed
        /// when that block ends.
        /// </summary>
        private StreamReader sr;

        /// <summary>
        /// strFileName is the file to scan. FileName only names the output file, which is opened in
        /// append mode, so each run adds another block after any earlier ones.
        /// </summary>
        public LWI18NUtility(string strFileName, string FileName)
        {
            string strLine;

            int i = 0;
            ArrayList arryLineNumbers = new ArrayList();
            try
            {
                ArrayList arryMessages = new ArrayList();
                using(sr = System.IO.File.OpenText(strFileName))
                {

                    strLine = sr.ReadLine();
                    while (strLine != null)
                    {
                        // The counter goes up for every line read, comment lines included, so the
                        // recorded numbers are 1-based physical line numbers.
                        i++;
                        strLine = strLine.Trim();
                        if (!(strLine.StartsWith("//")))
                        {
                            string strMessage = strLine;
                            // The working line shrinks as each quoted pair is cut out of it, and
                            // the loop stops when no opening quote or no closing quote is left.
                            while (strLine.Length > 0)
                            {
                                strMessage = strLine;
                                int bQuote = strMessage.IndexOf('"');
                                int EQuote = 0;
                                if (bQuote < 0)
                                {
                                    break;
                                }
                                else
                                {
                                    strMessage = strMessage.Remove(0, bQuote + 1);
                                    EQuote = strMessage.IndexOf('"');
                                    if (EQuote < 0)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        strMessage = strMessage.Substring(0, EQuote);
                                        // An empty pair "" gives EQuote 0, so nothing is recorded
                                        // for it, but the pair is still cut from the line below.
                                        if (EQuote > 0)
                                        {
                                            arryMessages.Add(strMessage);
                                            //to track the line number..
                                            arryLineNumbers.Add(i);
                                        }
                                        // Removes the opening quote, the text and the closing
                                        // quote, which is EQuote + 2 characters. For the line a
                                        // "Hi" b, bQuote is 2 and EQuote is 2, which leaves a  b,
                                        // and the next pass finds no quote.
                                        strLine = strLine.Remove(bQuote, EQuote + 2);
                                    }
                                }
                            }
                        }
                        strLine = sr.ReadLine();
                    }
                    System.IO.StreamWriter fs = new System.IO.StreamWriter(@"D:\" + FileName + ".txt", true);
                    fs.WriteLine("FileName: " + strFileName);
                    for (int i1 = 0; i1 < arryMessages.Count; i1++)
                    {
                        fs.Write(arryMessages[i1].ToString());
                        fs.WriteLine(arryLineNumbers[i1].ToString());
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening, reading or writing is caught here, so the
                // constructor returns normally and the caller is not told about the error.
                string s = ex.Message.ToString();
            }
        }
    }
}
