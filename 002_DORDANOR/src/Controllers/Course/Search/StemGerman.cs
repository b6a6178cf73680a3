/*
 * Turns one German word into a list of candidate base forms. Process lowercases the word and
 * strips at most one separable prefix, then a leading "ge" or "zu", then a verb ending that
 * replaceEn rewrites to an infinitive, checking the inherited irregulars table between these
 * steps; if no verb ending matched, adjective endings are cut instead. The working form, its
 * variant, the cut prefix and the result list sit in instance fields that every helper shares and
 * Process resets on each call. formatResult builds the list from the input variant, the final form
 * and, on the rule path, an umlaut-free variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORDANOR.data;
using DORDANOR.Utils.ExtensionMethods;

namespace DORDANOR.Controllers.Course.Search
{
    public class StemGerman : Irregulars, IStemmer
    {
        /// <summary>
        /// Working form of the word; every helper reads and rewrites it in place.
        /// </summary>
        string w;
        /// <summary>
        /// Scratch value: first the input variant put into the list, later the candidate keys and
        /// the umlaut-free variant.
        /// </summary>
        string w2;
        /// <summary>
        /// Separable prefix cut by removePrefix and re-attached to whichever form is returned;
        /// empty when none was cut.
        /// </summary>
        string prefix;
        List<string> list;
        public StemGerman(ResourceFilesController ctrl)
            : base(ctrl, "irregular_de.txt", false) { }

        public List<string> Process(string word)
        {
            try
            {
                prefix = "";
                list = new List<string>();
                w = word.ToLower();
                w2 = w.ExRemoveAccents();
                w2 = w2.Replace("ss", "ß");

                if (!list.Contains(w2)) { list.Add(w2); }

                // The lookup uses w, the lowered word with its accents kept, not the variant w2.
                if (irregulars.ContainsKey(w))
                {
                    w = irregulars[w];
                    return formatResult(false);
                }

                bool sucess = false;
                // Prefixes are tried in this order and at most one is cut, so longer ones precede
                // their own beginnings: "zusammen" before "zu", "hinein" and "hinter" before
                // "hin", "bei" before "be". "verkauft" matches "ver", leaving w = "kauft" and
                // prefix = "ver".
                sucess = removePrefix("zusammen");
                if (!sucess) { sucess = removePrefix("zu"); }
                if (!sucess) { sucess = removePrefix("zer"); }
                if (!sucess) { sucess = removePrefix("wider"); }
                if (!sucess) { sucess = removePrefix("weg"); }
                if (!sucess) { sucess = removePrefix("vor"); }
                if (!sucess) { sucess = removePrefix("ver"); }
                if (!sucess) { sucess = removePrefix("über"); }
                if (!sucess) { sucess = removePrefix("unter"); }
                if (!sucess) { sucess = removePrefix("um"); }
                if (!sucess) { sucess = removePrefix("tot"); }
                if (!sucess) { sucess = removePrefix("teil"); }
                if (!sucess) { sucess = removePrefix("nieder"); }
                if (!sucess) { sucess = removePrefix("mit"); }
                if (!sucess) { sucess = removePrefix("miss"); }
                if (!sucess) { sucess = removePrefix("krank"); }
                if (!sucess) { sucess = removePrefix("hinter"); }
                if (!sucess) { sucess = removePrefix("hinein"); }
                if (!sucess) { sucess = removePrefix("hin"); }
                if (!sucess) { sucess = removePrefix("hervor"); }
                if (!sucess) { sucess = removePrefix("heraus"); }
                if (!sucess) { sucess = removePrefix("her"); }
                if (!sucess) { sucess = removePrefix("heim"); }
                if (!sucess) { sucess = removePrefix("fest"); }
                if (!sucess) { sucess = removePrefix("er"); }
                if (!sucess) { sucess = removePrefix("ent"); }
                if (!sucess) { sucess = removePrefix("ein"); }
                if (!sucess) { sucess = removePrefix("durch"); }
                if (!sucess) { sucess = removePrefix("dar"); }
                if (!sucess) { sucess = removePrefix("bei"); }
                if (!sucess) { sucess = removePrefix("be"); }
                if (!sucess) { sucess = removePrefix("aus"); }
                if (!sucess) { sucess = removePrefix("auf"); }
                if (!sucess) { sucess = removePrefix("an"); }
                if (!sucess) { sucess = removePrefix("ab"); }

                if (irregulars.ContainsKey(w))
                {
                    w = prefix + irregulars[w];
                    return formatResult(false);
                }

                // Runs after prefix removal, so "aufzumachen" becomes "zumachen" and then
                // "machen".
                removeGeZu();

                // Verb endings are rewritten to an infinitive: "spielt" becomes "spiel", then
                // "spielen". "sst", "iten" and "eten" are skipped so that "st" and "ten" do not
                // cut into stems such as "muss" or "arbeiten". Superlatives such as "schnellsten" and
                // "schnellste" skip "ten" and "te" and are cut with the adjective endings below.
                bool superlative = (w.Length > 7 && w.EndsWith("sten")) || (w.Length > 6 && w.EndsWith("ste"));
                // The chain stops at the first ending that matches: "kauft" fails every earlier
                // test, takes the final "t" rule and becomes "kaufen".
                sucess = replaceEn("est");
                if (!sucess && !w.EndsWith("sst")) { sucess = replaceEn("st"); }
                if (!sucess) { sucess = replaceEn("et"); }
                if (!sucess && !superlative && !w.EndsWith("iten") && !w.EndsWith("eten")) { sucess = replaceEn("ten"); }
                if (!sucess) { sucess = replaceEn("ete"); }
                if (!sucess && !superlative) { sucess = replaceEn("te"); }
                if (!sucess) { sucess = replaceEn("t"); }

                if (irregulars.ContainsKey(w))
                {
                    w = prefix + irregulars[w];
                    return formatResult(false);
                }

                // Also tries the stem with "ge" in front and, for "-en" stems, with "-en" swapped
                // for "-t" ("kaufen" becomes "kauft") as table keys.
                w2 = "ge" + w;
                if (irregulars.ContainsKey(w2))
                {
                    w = prefix + irregulars[w2];
                    return formatResult(false);
                }

                if (w.EndsWith("en"))
                {
                    w2 = w.Substring(0, w.Length - 2) + "t";
                    if (irregulars.ContainsKey(w2))
                    {
                        w = prefix + irregulars[w2];
                        return formatResult(false);
                    }
                }

                // Adjective endings are cut only when no verb ending matched, longest first, each
                // with a minimum word length so short words keep their ending: "schnellsten" (11
                // letters) skips the verb rules as a superlative and loses "sten" to become
                // "schnell".
                if (!sucess)
                {
                    if (w.Length > 9 && (w.EndsWith("testen") || w.EndsWith("tester") || w.EndsWith("testem") || w.EndsWith("testes")))
                    {
                        w = w.Substring(0, w.Length - 6);
                    }
                    else if (w.Length > 8 && w.EndsWith("teste"))
                    {
                        w = w.Substring(0, w.Length - 5);
                    }
                    else if (w.Length > 7 && (w.EndsWith("sten") || w.EndsWith("ster") || w.EndsWith("stem") || w.EndsWith("ndes") || w.EndsWith("nden") || w.EndsWith("ndem") || w.EndsWith("nder") || w.EndsWith("stes") || w.EndsWith("test")))
                    {
                        w = w.Substring(0, w.Length - 4);
                    }
                    else if (w.Length > 6 && (w.EndsWith("ern") || w.EndsWith("ste") || w.EndsWith("nde") || w.EndsWith("ten")))
                    {
                        w = w.Substring(0, w.Length - 3);
                    }
                    else if (w.Length > 5 && (w.EndsWith("te") || w.EndsWith("es") || w.EndsWith("en") || w.EndsWith("em") || w.EndsWith("er")))
                    {
                        w = w.Substring(0, w.Length - 2);
                    }
                    else if (w.Length > 3 && (w.EndsWith("e") || w.EndsWith("s")))
                    {
                        w = w.Substring(0, w.Length - 1);
                    }
                }

                // For stems over three letters, the first key that starts with w, in the table's
                // enumeration order, wins, and its value is returned with the prefix re-attached.
                if (w.Length > 3)
                {
                    foreach (var key in irregulars)
                    {
                        if (key.Key.StartsWith(w))
                        {
                            w = prefix + key.Value;
                            return formatResult(false);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Txt.logException(ex);
            }

            // After an exception, control also arrives here with w as far as it got; "verkauft"
            // ends as "verkaufen".
            w = prefix + w;
            return formatResult(true);
        }

        /// <summary>
        /// remove is true only on the rule path. In that case w2 becomes w with ä, ü and ö written
        /// as a, u and o and "ss" as "ß"; if w2 is longer than three letters, it is replaced by the
        /// value of the first table key that contains w (the stem, not the variant). Nothing is
        /// added twice, so the list holds one to three entries.
        /// </summary>
        public List<string> formatResult(bool remove)
        {
            if (!list.Contains(w)) { list.Add(w); }
            if (remove)
            {
                w2 = w.Replace('ä', 'a').Replace('ü', 'u').Replace('ö', 'o').Replace("ss", "ß");
                if (w2.Length > 3)
                {
                    foreach (var key in irregulars)
                    {
                        if (key.Key.Contains(w))
                        {
                            w2 = key.Value;
                            break;
                        }
                    }
                }

                if (!list.Contains(w2)) { list.Add(w2); }
            }

            return list;
        }

        /// <summary>
        /// The three listed "gehen" forms are left alone so their "ge" is not taken for a
        /// participle prefix. Otherwise a leading "ge" is dropped from words over four letters
        /// ending in "t" or "en" ("gemacht" becomes "macht"), then a leading "zu" from words over
        /// four letters ending in "en".
        /// </summary>
        private void removeGeZu()
        {
            if (w == "gehen" || w == "geht" || w == "gehst")
            {
                return;
            }

            //remove 'ge' at beginning
            if (w.StartsWith("ge"))
            {
                if (w.EndsWith("t") || w.EndsWith("en"))
                {
                    if (w.Length > 4)
                    {
                        w = w.Substring(2);
                    }
                }
            }

            //remove 'zu' at beginning
            if (w.StartsWith("zu"))
            {
                if (w.EndsWith("en"))
                {
                    if (w.Length > 4)
                    {
                        w = w.Substring(2);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts pre only from verb-like words ending in "t", "en" or "te" that keep more than two
        /// letters afterwards; "verkauft" (8 &gt; 3 + 2) becomes "kauft".
        /// </summary>
        private bool removePrefix(string pre)
        {
            if (w.StartsWith(pre))
            {
                if (w.EndsWith("t") || w.EndsWith("en") || w.EndsWith("te") || w.EndsWith("test"))
                {
                    if (w.Length > pre.Length + 2)
                    {
                        w = w.Substring(pre.Length);
                        prefix = pre;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// After suf is cut, the stem gets "n" if it ends in "el" or "er" and "en" otherwise, while
        /// "ier" and "iel" stems take "en": "wanderte" becomes "wander" and then "wandern", and
        /// "studiert" becomes "studier" and then "studieren".
        /// </summary>
        private bool replaceEn(string suf)
        {
            if (w.EndsWith(suf))
            {
                //remove ending
                w = w.Substring(0, w.Length - suf.Length);
                if (w.EndsWith("ier") || w.EndsWith("iel"))
                {
                    w += "en";
                }
                else if (w.EndsWith("el") || w.EndsWith("er"))
                {
                    w += "n";
                }
                else
                {
                    w += "en";
                }

                return true;
            }
            return false;
        }
    }
}
