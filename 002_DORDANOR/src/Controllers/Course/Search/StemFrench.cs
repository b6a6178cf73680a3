/*
 * Looks a French word up in an irregular-forms table. Process lowercases the word and passes it
 * through ExRemoveAccents, then checkIrregulars adds the mapped form to the list field that
 * Process creates fresh on each call. A word that is not a key yields an empty list.
 */
using System.Collections.Generic;
using DORDANOR.Utils.ExtensionMethods;
using System;

namespace DORDANOR.Controllers.Course.Search
{
    class StemFrench : Irregulars, IStemmer
    {
        List<string> list;
        public StemFrench(ResourceFilesController ctrl)
            : base(ctrl, "irregular_fr.txt", false) { }

        public List<string> Process(string word)
        {
            string word2 = string.Empty;
            list = new List<string>();
            try
            {
                word = word.ToLower().ExRemoveAccents();
                word2 = word;

                if (checkIrregulars(word2))
                {
                    return list;
                }

            }
            catch (Exception ex)
            {
                // A null word fails at ToLower; the error is logged and the empty list is
                // returned.
                data.Txt.logException(ex);
            }

            return list;
        }

        // check if the word is irregular
        private bool checkIrregulars(string text)
        {
            if (irregulars.ContainsKey(text))
            {
                list.Add(irregulars[text]);
                return true;
            }
            return false;
        }

    }
}
