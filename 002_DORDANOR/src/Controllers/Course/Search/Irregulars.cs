/*
 * Loads a comma-separated resource file into a lookup table for subclasses, which build it through
 * the protected constructor. Each line's first field becomes a key mapped to its second field,
 * optionally with accents stripped from both.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using DORDANOR.Utils.ExtensionMethods;

using stringEx = DORDANOR.Utils.ExtensionMethods.StringExtensions;

namespace DORDANOR.Controllers.Course.Search
{
    public class Irregulars
    {
        /// <summary>
        /// Maps each first-column key to its second-column value; only the first occurrence of a
        /// key is kept.
        /// </summary>
        protected Dictionary<string, string> irregulars;

        protected Irregulars(ResourceFilesController ctrl, string fileName, bool stripAccents)
        {
            this.irregulars = new Dictionary<string, string>();

            using (MemoryStream ms = new MemoryStream())
            {
                ctrl.CopyResourceFile(fileName, 0, ms);
                // Rewinds the stream after the copy so the reader starts at the copied data rather
                // than at its end.
                ms.Position = 0;
                using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                {
                    string line = string.Empty;
                    string[] delim = new string[1] { "," };
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] item = line.Split(delim, StringSplitOptions.None);
                        // Lines with fewer than two fields, blank lines included, are skipped;
                        // fields after the second are ignored.
                        if (item.Length >= 2)
                        {
                            if (stripAccents)
                            {
                                item[0] = item[0].ExRemoveAccents();
                                item[1] = item[1].ExRemoveAccents();
                            }
                            if (!this.irregulars.ContainsKey(item[0]))
                                this.irregulars.Add(item[0], item[1]);
                        }
                    }
                    sr.Close();
                }
            }
        }
    }
}
