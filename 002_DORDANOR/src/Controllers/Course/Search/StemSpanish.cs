/*
 * Produces a list of candidate base forms for one Spanish word. Process lowercases and normalises
 * the word and returns at once on a whole-word hit in the irregulars map inherited from the base
 * class. Otherwise it tries that map after known prefixes and replaces regular verb endings with
 * _r, both on the word and on a respelled copy. It then derives spelling and vowel alternations of
 * every candidate so far and adds candidates from plural, feminine and superlative endings. All
 * helpers share three instance fields: w is the word being tested, w2 is scratch and list collects
 * the results, which never holds the same string twice. Because this state is shared, two calls on
 * one instance must not overlap, and each step must reset w before it runs.
 */
using DORDANOR.Utils.ExtensionMethods;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Search
{
    /// <summary>
    /// Class for stemming of Spanish texts
    /// </summary>
    public class StemSpanish : Irregulars, IStemmer
    {
        /// <summary>
        /// Word being tested; replaceSuffix reads it, and Process and checkAlternations1 overwrite
        /// it, so every step starts by setting it again.
        /// </summary>
        private string w;
        /// <summary>
        /// Scratch for the candidate built by replaceSuffix; it means nothing between calls.
        /// </summary>
        private string w2;
        /// <summary>
        /// Result of the current call; Process assigns a fresh list each time, so a list returned
        /// earlier is not changed by later calls.
        /// </summary>
        private List<string> list;

        /// <summary>
        /// Create instance of Spanish stemmer
        /// </summary>
        public StemSpanish(ResourceFilesController ctrl) : base(ctrl, "irregular_es.txt", true)
        {
            // nothing more
        }

        /// <summary>
        /// Process word
        /// </summary>
        /// <param name="word">Word to procecss</param>
        public List<string> Process(string word)
        {
            try
            {
                // Created before any check, so an over-long word, or a null one whose Length
                // throws and is caught below, returns an empty list rather than null.
                list = new List<string>();

                // Words over 20 characters are not stemmed at all; the length is measured before
                // lowercasing and accent removal.
                if (word.Length > 20)
                {
                    return list;
                }

                // All later matching uses this lowercased ExRemoveAccents form, and every prefix
                // and ending below is written without accents.
                word = word.ToLower().ExRemoveAccents();
                w = word;

                // A whole-word hit adds its mapped form and ends the call, skipping every rule
                // below.
                if (checkIrregulars(w))
                {
                    return list;
                }

                // Prefix rules: the first prefix whose remainder is found in the map adds one
                // candidate and stops the chain. Longer prefixes therefore come before shorter
                // ones that begin them, e.g. sus, subs, sub, su and recon, recom, re, r. Unlike
                // the whole-word hit, a match here does not end the call.
                var found = false;

                if (!found)
                {
                    found = checkIrregulars(w, "yuxta", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "trans", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "super", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "sus", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "subs", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "sub", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "su", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "sos", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "sobre", "");
                }

                if (!found)
                {
                    // Here the prefix is swapped rather than dropped: for a word satisfX the map
                    // is searched for hX, and a mapped value hY is accepted and turned back into
                    // satisfY.
                    found = checkIrregulars(w, "satisf", "h");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "retro", "");
                }

                if (!found)
                {
                    // reel, r, corr and col are all replaced by el for the lookup, and the mapped
                    // value must start with el to be accepted.
                    found = checkIrregulars(w, "reel", "el");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "recon", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "recom", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "re", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "r", "el");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "pro", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "presu", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "predis", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "pre", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "pos", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "per", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "ob", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "o", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "man", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "mal", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "inter", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "indis", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "im", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "ex", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "equi", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "entre", "");
                }

                if (!found)
                {
                    // ent is looked up as p followed by the rest of the word.
                    found = checkIrregulars(w, "ent", "p");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "dis", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "descom", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "desa", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "des", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "de", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "corr", "el");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "cor", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "contra", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "con", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "com", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "col", "el");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "bien", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "ben", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "ante", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "ad", "");
                }

                if (!found)
                {
                    found = checkIrregulars(w, "abs", "");
                }

                if (!found)
                {
                    // a comes last, so the longer prefixes ante, ad and abs are tried before it.
                    found = checkIrregulars(w, "a", "");
                }

                // The prefix checks never change w, but regularConjugations reads it, so it is set
                // to the normalised word explicitly.
                w = word;

                regularConjugations();

                // Second pass on a respelled copy that turns every uy into ui and inserts i into
                // nese, jese, nendo and yendo, so these forms can reach the iese and iendo
                // endings. For example, leyendo becomes leyiendo and the er chain gives ley_r,
                // while the first pass only gave leyend_r through the final o.
                w = word;
                w = w.Replace("uy", "ui");
                w = w.Replace("nese", "niese");
                w = w.Replace("jese", "jiese");
                w = w.Replace("nendo", "niendo");
                w = w.Replace("yendo", "yiendo");

                regularConjugations();

                // ToArray takes a snapshot because checkAlternations1 appends to list while this
                // loop runs, and enumerating list itself would then throw. The snapshot holds
                // every candidate so far, including a prefix-irregular result.
                foreach (var t in list.ToArray())
                {
                    // er_r collapses to _r, so comeremos, which gave comer_r in the ar chain
                    // through emos, also feeds com_r into the alternations. Every ue or ie is then
                    // reduced in three ways, and each result, even when unchanged, goes through
                    // all the alternations.
                    var t2 = t.Replace("er_r", "_r");
                    checkAlternations1(t2.Replace("ue", "o"));
                    checkAlternations1(t2.Replace("ue", "u"));
                    checkAlternations1(t2.Replace("ie", "e"));
                }

                // checkAlternations1 leaves w holding its last variant, so w is reset before the
                // noun and adjective endings.
                w = word;

                // Plural endings: the first match adds one candidate and ends this group, e.g.
                // luces gives luz through ces, leones gives leon through nes, and casas gives casa
                // through as.
                found = false;

                if (!found)
                {
                    found = replaceSuffix("aes", "a");
                }

                if (!found)
                {
                    found = replaceSuffix("ces", "z");
                }

                if (!found)
                {
                    found = replaceSuffix("des", "d");
                }

                if (!found)
                {
                    found = replaceSuffix("ies", "i");
                }

                if (!found)
                {
                    found = replaceSuffix("les", "l");
                }

                if (!found)
                {
                    found = replaceSuffix("mes", "m");
                }

                if (!found)
                {
                    found = replaceSuffix("nes", "n");
                }

                if (!found)
                {
                    found = replaceSuffix("res", "r");
                }

                if (!found)
                {
                    found = replaceSuffix("ses", "s");
                }

                if (!found)
                {
                    found = replaceSuffix("yes", "y");
                }

                if (!found)
                {
                    found = replaceSuffix("zes", "z");
                }

                if (!found)
                {
                    found = replaceSuffix("as", "a");
                }

                if (!found)
                {
                    found = replaceSuffix("es", "e");
                }

                if (!found)
                {
                    found = replaceSuffix("os", "o");
                }

                // Feminine endings, tried on the original word; found is cleared so this group
                // runs even when a plural ending matched. poetisa gives poet, and gata gives gat.
                found = false;

                w = word;

                if (!found)
                {
                    found = replaceSuffix("tatriz", "tor");
                }

                if (!found)
                {
                    // The three-argument overload runs both replacements, so actriz gives both
                    // actor and acdor.
                    found = replaceSuffix("triz", "tor", "dor");
                }

                if (!found)
                {
                    found = replaceSuffix("tisa", "t");
                }

                if (!found)
                {
                    // esa and ina are dropped whole here, while the next group turns them into es
                    // and in, so princesa yields both princ and princes.
                    found = replaceSuffix("esa", "");
                }

                if (!found)
                {
                    found = replaceSuffix("ina", "");
                }

                if (!found)
                {
                    found = replaceSuffix("a", "");
                }

                // Superlative and gender endings. The -isimo rules rebuild a base from the stem:
                // felicisimo gives feliz, riquisimo gives rico, amabilisimo gives amable and
                // altisimo gives alt.
                found = false;

                w = word;

                if (!found)
                {
                    // The explicit minLen 1 equals the default of the two-argument overload;
                    // valentisimo gives valiente, and fortisimo gives fuerte.
                    found = replaceSuffix("entisimo", "iente", 1);
                }

                if (!found)
                {
                    found = replaceSuffix("ortisimo", "uerte", 1);
                }

                if (!found)
                {
                    found = replaceSuffix("bilisimo", "ble");
                }

                if (!found)
                {
                    found = replaceSuffix("quisimo", "co");
                }

                if (!found)
                {
                    found = replaceSuffix("guisimo", "go");
                }

                if (!found)
                {
                    found = replaceSuffix("cisimo", "z");
                }

                if (!found)
                {
                    found = replaceSuffix("rrimo", "r");
                }

                if (!found)
                {
                    found = replaceSuffix("isimo", "");
                }

                // Only masculine -isimo forms are listed, so altisima falls through to a and
                // becomes altisimo rather than a stem.
                if (!found)
                {
                    found = replaceSuffix("ana", "an");
                }

                if (!found)
                {
                    found = replaceSuffix("esa", "es");
                }

                if (!found)
                {
                    found = replaceSuffix("ina", "in");
                }

                if (!found)
                {
                    found = replaceSuffix("ola", "ol");
                }

                if (!found)
                {
                    found = replaceSuffix("ona", "on");
                }

                if (!found)
                {
                    found = replaceSuffix("ora", "or");
                }

                if (!found)
                {
                    found = replaceSuffix("uza", "uz");
                }

                if (!found)
                {
                    // as and a map to the masculine o, so gatas and gata give gato; es and s are
                    // dropped last, so libros gives libro.
                    found = replaceSuffix("as", "o");
                }

                if (!found)
                {
                    found = replaceSuffix("a", "o");
                }

                if (!found)
                {
                    found = replaceSuffix("es", "");
                }

                if (!found)
                {
                    found = replaceSuffix("s", "");
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged, and the candidates gathered so far are returned instead
                // of the exception reaching the caller.
                data.Txt.logException(ex);
            }

            return list;
        }

        /// <summary>
        /// Adds the mapped form without a duplicate check; it is only called while the list is
        /// still empty.
        /// </summary>
        private bool checkIrregulars(string text)
        {
            if (irregulars.ContainsKey(text))
            {
                list.Add(irregulars[text]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strips origPrefix, puts newPrefix in front and looks the result up. The mapped value is
        /// accepted only if it starts with newPrefix, which an empty one always does, and the
        /// candidate is origPrefix plus the mapped value minus newPrefix. With re and an empty new
        /// prefix, reX gives re followed by the mapped form of X. Returns false when the prefix is
        /// absent, the lookup misses or the value fails the check.
        /// </summary>
        private bool checkIrregulars(string text, string origPrefix, string newPrefix)
        {
            if (text.StartsWith(origPrefix))
            {
                text = newPrefix + text.Substring(origPrefix.Length);

                if (irregulars.ContainsKey(text))
                {
                    text = irregulars[text];

                    if (newPrefix == "" || text.StartsWith(newPrefix))
                    {
                        text = origPrefix + text.Substring(newPrefix.Length);

                        list.Add(text);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Three ending chains for ar, er and ir verbs run against w. Within a chain the first
        /// ending that matches adds a candidate and stops that chain, but all three chains always
        /// run, so one word can give up to three different candidates.
        /// </summary>
        private void regularConjugations()
        {
            // ar verb endings
            var found = false;

            // hablamos passes every longer ar ending and matches amos, giving habl_r; the er and
            // ir chains also stop at amos and produce the same string, which is not added again.
            if (!found)
            {
                found = replaceAr("ariamos");
            }

            if (!found)
            {
                found = replaceAr("aremos");
            }

            if (!found)
            {
                found = replaceAr("ariais");
            }

            if (!found)
            {
                found = replaceAr("asteis");
            }

            if (!found)
            {
                found = replaceAr("abamos");
            }

            if (!found)
            {
                found = replaceAr("aramos");
            }

            if (!found)
            {
                found = replaceAr("aremos");
            }

            if (!found)
            {
                found = replaceAr("asemos");
            }

            if (!found)
            {
                found = replaceAr("abais");
            }

            if (!found)
            {
                found = replaceAr("arais");
            }

            if (!found)
            {
                found = replaceAr("areis");
            }

            if (!found)
            {
                found = replaceAr("arian");
            }

            if (!found)
            {
                found = replaceAr("arias");
            }

            if (!found)
            {
                found = replaceAr("aseis");
            }

            if (!found)
            {
                found = replaceAr("aban");
            }

            if (!found)
            {
                found = replaceAr("abas");
            }

            if (!found)
            {
                found = replaceAr("amos");
            }

            if (!found)
            {
                found = replaceAr("ando");
            }

            if (!found)
            {
                found = replaceAr("aran");
            }

            if (!found)
            {
                found = replaceAr("aras");
            }

            if (!found)
            {
                found = replaceAr("aren");
            }

            if (!found)
            {
                found = replaceAr("ares");
            }

            if (!found)
            {
                found = replaceAr("aria");
            }

            if (!found)
            {
                found = replaceAr("aron");
            }

            if (!found)
            {
                found = replaceAr("asen");
            }

            if (!found)
            {
                found = replaceAr("ases");
            }

            if (!found)
            {
                found = replaceAr("aste");
            }

            // emos sits in the ar chain, so comeremos stops here with comer_r before the er chain
            // gives com_r.
            if (!found)
            {
                found = replaceAr("emos");
            }

            if (!found)
            {
                found = replaceAr("aba");
            }

            if (!found)
            {
                found = replaceAr("ado");
            }

            if (!found)
            {
                found = replaceAr("ais");
            }

            if (!found)
            {
                found = replaceAr("ara");
            }

            if (!found)
            {
                found = replaceAr("are");
            }

            if (!found)
            {
                found = replaceAr("ase");
            }

            if (!found)
            {
                found = replaceAr("eis");
            }

            if (!found)
            {
                found = replaceAr("ad");
            }

            if (!found)
            {
                found = replaceAr("an");
            }

            if (!found)
            {
                found = replaceAr("as");
            }

            if (!found)
            {
                found = replaceAr("en");
            }

            if (!found)
            {
                found = replaceAr("es");
            }

            if (!found)
            {
                found = replaceAr("a");
            }

            if (!found)
            {
                found = replaceAr("e");
            }

            if (!found)
            {
                found = replaceAr("o");
            }

            // er verb endings

            found = false;

            // comiamos stops at iamos in this chain with com_r, while the ar chain had stopped at
            // amos with comi_r; the ir chain repeats com_r, so two candidates remain.
            if (!found)
            {
                found = replaceEr("eriamos");
            }

            if (!found)
            {
                found = replaceEr("ieramos");
            }

            if (!found)
            {
                found = replaceEr("ieremos");
            }

            if (!found)
            {
                found = replaceEr("iesemos");
            }

            if (!found)
            {
                found = replaceEr("eremos");
            }

            if (!found)
            {
                found = replaceEr("eriais");
            }

            if (!found)
            {
                found = replaceEr("ierais");
            }

            if (!found)
            {
                found = replaceEr("iereis");
            }

            if (!found)
            {
                found = replaceEr("ieseis");
            }

            if (!found)
            {
                found = replaceEr("isteis");
            }

            if (!found)
            {
                found = replaceEr("ereis");
            }

            if (!found)
            {
                found = replaceEr("erian");
            }

            if (!found)
            {
                found = replaceEr("erias");
            }

            // comiendo gives com_r here, while the ar chain, which lacks iendo, already matched
            // its final o and added comiend_r.
            if (!found)
            {
                found = replaceEr("iendo");
            }

            if (!found)
            {
                found = replaceEr("ieran");
            }

            if (!found)
            {
                found = replaceEr("ieras");
            }

            if (!found)
            {
                found = replaceEr("ieren");
            }

            if (!found)
            {
                found = replaceEr("ieres");
            }

            if (!found)
            {
                found = replaceEr("ieron");
            }

            if (!found)
            {
                found = replaceEr("iesen");
            }

            if (!found)
            {
                found = replaceEr("ieses");
            }

            if (!found)
            {
                found = replaceEr("iamos");
            }

            if (!found)
            {
                found = replaceEr("amos");
            }

            if (!found)
            {
                found = replaceEr("emos");
            }

            if (!found)
            {
                found = replaceEr("eran");
            }

            if (!found)
            {
                found = replaceEr("eras");
            }

            if (!found)
            {
                found = replaceEr("eria");
            }

            if (!found)
            {
                found = replaceEr("iera");
            }

            if (!found)
            {
                found = replaceEr("iere");
            }

            if (!found)
            {
                found = replaceEr("iese");
            }

            if (!found)
            {
                found = replaceEr("imos");
            }

            if (!found)
            {
                found = replaceEr("iste");
            }

            if (!found)
            {
                found = replaceEr("iais");
            }

            if (!found)
            {
                found = replaceEr("era");
            }

            if (!found)
            {
                found = replaceEr("ere");
            }

            if (!found)
            {
                found = replaceEr("ido");
            }

            if (!found)
            {
                found = replaceEr("ais");
            }

            if (!found)
            {
                found = replaceEr("eis");
            }

            if (!found)
            {
                found = replaceEr("ian");
            }

            if (!found)
            {
                found = replaceEr("ias");
            }

            if (!found)
            {
                found = replaceEr("an");
            }

            if (!found)
            {
                found = replaceEr("as");
            }

            if (!found)
            {
                found = replaceEr("ed");
            }

            if (!found)
            {
                found = replaceEr("en");
            }

            if (!found)
            {
                found = replaceEr("es");
            }

            if (!found)
            {
                found = replaceEr("io");
            }

            if (!found)
            {
                found = replaceEr("ia");
            }

            if (!found)
            {
                found = replaceEr("a");
            }

            if (!found)
            {
                found = replaceEr("e");
            }

            if (!found)
            {
                found = replaceEr("o");
            }

            if (!found)
            {
                // The single-vowel endings come last, so they apply only when no longer ending of
                // this chain fits.
                found = replaceEr("i");
            }

            // ir verb endings

            found = false;

            // Many endings are shared with the er chain: vivimos reaches imos in both and gives
            // the single candidate viv_r, while the ar chain adds nothing for it.
            if (!found)
            {
                found = replaceIr("iriamos");
            }

            if (!found)
            {
                found = replaceIr("ieramos");
            }

            if (!found)
            {
                found = replaceIr("ieremos");
            }

            if (!found)
            {
                found = replaceIr("iesemos");
            }

            if (!found)
            {
                found = replaceIr("ierais");
            }

            if (!found)
            {
                found = replaceIr("iereis");
            }

            if (!found)
            {
                found = replaceIr("ieseis");
            }

            if (!found)
            {
                found = replaceIr("iremos");
            }

            if (!found)
            {
                found = replaceIr("iriais");
            }

            if (!found)
            {
                found = replaceIr("isteis");
            }

            if (!found)
            {
                found = replaceIr("iendo");
            }

            if (!found)
            {
                found = replaceIr("ieran");
            }

            if (!found)
            {
                found = replaceIr("ieras");
            }

            if (!found)
            {
                found = replaceIr("ieren");
            }

            if (!found)
            {
                found = replaceIr("ieres");
            }

            if (!found)
            {
                found = replaceIr("ieron");
            }

            if (!found)
            {
                found = replaceIr("iesen");
            }

            if (!found)
            {
                found = replaceIr("ieses");
            }

            if (!found)
            {
                found = replaceIr("ireis");
            }

            if (!found)
            {
                found = replaceIr("irian");
            }

            if (!found)
            {
                found = replaceIr("irias");
            }

            if (!found)
            {
                found = replaceIr("iamos");
            }

            if (!found)
            {
                found = replaceIr("amos");
            }

            if (!found)
            {
                found = replaceIr("iais");
            }

            if (!found)
            {
                found = replaceIr("iera");
            }

            if (!found)
            {
                found = replaceIr("iere");
            }

            if (!found)
            {
                found = replaceIr("iese");
            }

            if (!found)
            {
                found = replaceIr("imos");
            }

            if (!found)
            {
                found = replaceIr("iran");
            }

            if (!found)
            {
                found = replaceIr("iras");
            }

            if (!found)
            {
                found = replaceIr("iria");
            }

            if (!found)
            {
                found = replaceIr("iste");
            }

            if (!found)
            {
                found = replaceIr("ais");
            }

            if (!found)
            {
                found = replaceIr("ian");
            }

            if (!found)
            {
                found = replaceIr("ias");
            }

            if (!found)
            {
                found = replaceIr("ido");
            }

            if (!found)
            {
                found = replaceIr("ira");
            }

            if (!found)
            {
                found = replaceIr("ire");
            }

            if (!found)
            {
                found = replaceIr("an");
            }

            if (!found)
            {
                found = replaceIr("as");
            }

            if (!found)
            {
                found = replaceIr("en");
            }

            if (!found)
            {
                found = replaceIr("es");
            }

            if (!found)
            {
                found = replaceIr("ia");
            }

            if (!found)
            {
                found = replaceIr("id");
            }

            if (!found)
            {
                found = replaceIr("io");
            }

            if (!found)
            {
                found = replaceIr("is");
            }

            if (!found)
            {
                found = replaceIr("a");
            }

            if (!found)
            {
                found = replaceIr("e");
            }

            if (!found)
            {
                found = replaceIr("o");
            }

            if (!found)
            {
                found = replaceIr("i");
            }

        }

        /// <summary>
        /// The three verb helpers make the same call: drop the ending, append _r and keep at least
        /// one stem character, so a bare amos adds nothing because no stem remains.
        /// </summary>
        private bool replaceAr(string suf)
        {
            return replaceSuffix(suf, "_r", 1);
        }

        private bool replaceEr(string suf)
        {
            return replaceSuffix(suf, "_r", 1);
        }

        private bool replaceIr(string suf)
        {
            return replaceSuffix(suf, "_r", 1);
        }

        /// <summary>
        /// Keeps the one-character minimum stem.
        /// </summary>
        private bool replaceSuffix(string suf, string rep)
        {
            return replaceSuffix(suf, rep, 1);
        }

        /// <summary>
        /// Both calls always run before the results are combined, so rep2 is added even when rep1
        /// already matched.
        /// </summary>
        private bool replaceSuffix(string suf, string rep1, string rep2)
        {
            var r1 = replaceSuffix(suf, rep1, 1);
            var r2 = replaceSuffix(suf, rep2, 1);

            return r1 || r2;
        }

        /// <summary>
        /// Removes suf from w when w ends with it and at least minLen characters remain, then
        /// appends rep; w itself is left unchanged. The candidate is added only if new, but true is
        /// returned on any match, so a duplicate still ends the caller's chain. For w = luces and
        /// suf ces, 5 - 3 = 2 characters remain and rep z gives luz.
        /// </summary>
        private bool replaceSuffix(string suf, string rep, int minLen)
        {
            if (w.EndsWith(suf) && (w.Length - suf.Length) >= minLen)
            {
                w2 = w.Substring(0, w.Length - suf.Length);
                w2 += rep;

                if (!list.Contains(w2))
                {
                    list.Add(w2);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds text itself and then one variant per block. Each variant is built from the
        /// untouched text by replacing every occurrence of a pattern, not only at the stem's end,
        /// and the later replaces in a block undo side effects of the first. Only variants that
        /// differ from text and are not yet listed are added, and w is left holding the last
        /// variant.
        /// </summary>
        private void checkAlternations1(string text)
        {
            // orig is empty here, so text is added unless it is empty or already listed.
            addDiffrent(text, "");

            w = text;
            w = w.Replace("cac", "caz");
            addDiffrent(w, text);

            // c becomes z, and sz and zz are turned back so that an existing sc survives and cc
            // ends as cz; venc_r gives venz_r.
            w = text;
            w = w.Replace("c", "z");
            w = w.Replace("sz", "sc");
            w = w.Replace("zz", "cz");
            addDiffrent(w, text);

            w = text;
            // venc_r gives venqu_r.
            w = w.Replace("nc", "nqu");
            addDiffrent(w, text);

            w = text;
            // z becomes c, with cc turned into zc so an existing zc is kept.
            w = w.Replace("z", "c");
            w = w.Replace("cc", "zc");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("zc", "c");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("j", "c");
            addDiffrent(w, text);

            w = text;
            // c becomes q everywhere except after n, which the second replace restores.
            w = w.Replace("c", "q");
            w = w.Replace("nq", "nc");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("j", "g");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("qu", "c");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("gu", "g");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("ei", "i");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("ie", "i");
            addDiffrent(w, text);

            w = text;
            // i becomes e and any resulting ee collapses to i; pid_r gives ped_r.
            w = w.Replace("i", "e");
            w = w.Replace("ee", "i");
            addDiffrent(w, text);

            w = text;
            // The cleanups undo the inserted e wherever i already follows e or a, or precedes e or
            // a; pid_r gives peid_r.
            w = w.Replace("i", "ei");
            w = w.Replace("eei", "ei");
            w = w.Replace("aei", "ai");
            w = w.Replace("eie", "ie");
            w = w.Replace("eia", "ia");
            addDiffrent(w, text);

            w = text;
            // hu becomes o, and an ehu already present is restored by the second replace.
            w = w.Replace("hu", "o");
            w = w.Replace("eo", "ehu");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("uy", "u");
            addDiffrent(w, text);

            w = text;
            // A g before o is left alone, and an existing gu is not doubled: pag_r gives pagu_r,
            // while sigu_r comes back unchanged and is skipped.
            w = w.Replace("g", "gu");
            w = w.Replace("uu", "u");
            w = w.Replace("uo", "o");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("sg", "s");
            addDiffrent(w, text);

            w = text;
            // o and u are swapped in both directions, e.g. durm_r gives dorm_r.
            w = w.Replace("o", "u");
            addDiffrent(w, text);

            w = text;
            w = w.Replace("u", "o");
            addDiffrent(w, text);

            w = text;
            // Removes every er wherever it occurs.
            w = w.Replace("er", "");
            addDiffrent(w, text);
        }

        /// <summary>
        /// With orig set to the source text, a block that changed nothing adds nothing.
        /// </summary>
        private void addDiffrent(string text, string orig)
        {
            if (text != orig && !list.Contains(text))
            {
                list.Add(text);
            }
        }
    }
}
