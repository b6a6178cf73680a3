/*
 * Reduces one English word to a base form by trying steps in a fixed order: the irregulars lookup
 * inherited from Irregulars, a short list of words kept as given, a length cap, apostrophe
 * handling, a digits check, and finally one long chain of suffix rules where the first matching
 * ending decides the rewrite. The rules use two helpers: remove, which cuts characters from the
 * end, and replaceFirst, which swaps the first regex match for a replacement. Doubled letters
 * before "-ing" and "-ed" are handled by rule58 and rule62 through
 * stemWithDuplicateCharacterCheck. Every path, failures included, returns a new list holding
 * exactly one string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DORDANOR.Controllers.Course.Search
{
    /// <summary>
    /// Holds no per-call state: Process works on locals, the inherited irregulars lookup and the
    /// two length fields, which Process only reads.
    /// </summary>
    public class StemEnglish : Irregulars, IStemmer
    {
        /// <summary>
        /// 20 characters, the length of the sample string; Process returns longer words untouched.
        /// The second constructor can replace it.
        /// </summary>
        public int maxWordLength = "deoxyribonucleicacid".Length;
        /// <summary>
        /// 8 characters, the length of the sample string, unless the second constructor replaces
        /// it.
        /// </summary>
        public int maxAcronymLength = "CAVASSOO".Length;
        /// <summary>
        /// Hands the English irregulars resource name to the Irregulars base, which supplies the
        /// irregulars lookup used first in Process; the false flag is interpreted there.
        /// </summary>
        public StemEnglish(ResourceFilesController ctrl) : base(ctrl, "irregular_en.txt", false) { }
        /// <summary>
        /// Chains to the first constructor, so the irregulars setup runs before the two limits are
        /// overwritten.
        /// </summary>
        public StemEnglish(ResourceFilesController ctrl, int wordLength, int acronymLength)
            : this(ctrl)
        {
            // Replaces the defaults from the field initialisers after the base setup has finished.
            maxWordLength = wordLength;
            maxAcronymLength = acronymLength;
        }

        /// <summary>
        /// The first step that applies returns, so an irregulars entry wins over every rule and a
        /// problem word never reaches the suffix chain. Suffix tests are case-sensitive and written
        /// in lower case, so an upper-case word such as "CATS" that is not an irregulars key passes
        /// the chain unchanged.
        /// </summary>
        public List<string> Process(string word)
        {
            // Any exception thrown in the steps below is caught and logged, and the input is
            // returned as the single result.
            try
            {

                // if word is present in irregulars list
                string originalWord = word;
                if (irregulars.ContainsKey(word))
                {
                    // The mapped form is returned as stored, with no suffix rule applied to it.
                    return formatResult(irregulars[word]);
                }

                // if is a problem result, just send back the same word
                if (isProblemWord(word))
                {
                    // Without this check, "this" would reach the "is" rule and become "the", "was"
                    // would lose its "s", and "during" would hit the "uring" rule and become
                    // "dure".
                    return formatResult(word);
                }

                // max len for a compound word or acronym
                if (word.Length > maxWordLength)
                {
                    // Over maxWordLength, 20 by default, a word skips every later step, including
                    // apostrophe handling.
                    return formatResult(word);
                }

                // if contain apostrophy
                if (word.IndexOf("'") != -1)
                {
                    // Both trailing tests look at the input, so at most one applies: "dog's" loses
                    // two characters to "dog", and "students'" loses one to "students". The [sS]
                    // class also accepts an upper-case "'S", and remove cuts two characters either
                    // way.
                    if (Regex.IsMatch(word, "^.*'[sS]$"))
                        originalWord = remove(word, "'s");
                    if (Regex.IsMatch(word, "^.*'$"))
                        originalWord = remove(word, "'");
                    // Tested on the already trimmed form, so "don't" becomes "do" and "isn't"
                    // becomes "is".
                    if (originalWord.EndsWith("n't"))
                        originalWord = remove(originalWord, "n't");
                    // Each Replace rewrites every occurrence, not just a trailing one, and can put
                    // a space into the single result: "they've" becomes "they have" and "we're"
                    // becomes "we are".
                    originalWord = originalWord.Replace("'ve", " have");
                    originalWord = originalWord.Replace("'re", " are");
                    originalWord = originalWord.Replace("'m", " am");
                    // Words with an apostrophe always return here, so "students'" stays plural
                    // because the suffix rules never see it.
                    return formatResult(originalWord);
                }

                // ignore numbers
                if (Regex.IsMatch(word, "^\\d+$"))
                {
                    // Only all-digit strings such as "123" return here; mixed tokens such as "3d"
                    // continue to the suffix rules.
                    return formatResult(word);
                }

                // rules applied in following sequence
                if (word.EndsWith("aceous"))
                { originalWord = remove(word, "aceous"); }
                else if (word.EndsWith("ces"))
                { originalWord = remove(word, "s"); } // rule 1
                else if (
                   !word.EndsWith("cs") &&
                   !word.EndsWith("sis") &&
                   !word.EndsWith("tis") &&
                   !word.EndsWith("ss") &&
                   !word.EndsWith("eed"))
                {

                    // Reached only for words not ending in "cs", "sis", "tis", "ss" or "eed";
                    // those fall through to the return unchanged, as "analysis", "class" and
                    // "agreed" do. Only the first matching ending in this chain is applied, so
                    // specific endings come before the shorter ones they contain: "planned" hits
                    // "nned" and becomes "plan" before "ned" could make it "planne". remove cuts
                    // as many characters as its second argument has, so "committed" loses "ted" to
                    // become "commit" and "preferred" loses "red" to become "prefer".
                    if (word.EndsWith("eeds"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("ued"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ues"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("ees"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("oes"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("iases"))
                    { originalWord = remove(word, "es"); }
                    else if (word.EndsWith("uses"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("sses"))
                    { originalWord = remove(word, "es"); }
                    else if (word.EndsWith("eses"))
                    {
                        // Ordering limits this branch to "-eses" plurals: "theses" loses "es" and
                        // gains "is" to become "thesis", while "biases" and "addresses" are cut to
                        // "bias" and "address" by earlier branches.
                        originalWord = remove(word, "es");
                        originalWord += "is";
                    }
                    else if (word.EndsWith("ses"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("tled"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("pled"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("bled"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("eled"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("lled"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("led"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("ened"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("ained"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("erned"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("rned"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("nned"))
                    { originalWord = remove(word, "ned"); }
                    else if (word.EndsWith("oned"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("gned"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("ned"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ifted"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("ected"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("vided"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ved"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ced"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("erred"))
                    { originalWord = remove(word, "red"); }
                    else if (word.EndsWith("urred"))
                    { originalWord = remove(word, "red"); }
                    else if (word.EndsWith("lored"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("eared"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("tored"))
                    { originalWord = replaceFirst(word, "ed", "e"); }
                    else if (word.EndsWith("ered"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("red"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("reds"))
                    { originalWord = remove(word, "ds"); }
                    else if (word.EndsWith("tted"))
                    { originalWord = remove(word, "ted"); }
                    else if (word.EndsWith("noted"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("leted"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("uted"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ated"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ted"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("anges"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("aining"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("acting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("tting"))
                    { originalWord = remove(word, "ting"); }
                    else if (word.EndsWith("ttings"))
                    { originalWord = remove(word, "tings"); }
                    else if (word.EndsWith("viding"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("ssed"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("sed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("titudes"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("umed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ulted"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("uming"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("fulness"))
                    { originalWord = remove(word, "ness"); }
                    else if (word.EndsWith("ousness"))
                    { originalWord = remove(word, "ness"); }
                    else if (word.EndsWith("rabed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("rebed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("ribed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("robed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("rubed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("bed"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("beds"))
                    { originalWord = remove(word, "eds"); }
                    else if (word.EndsWith("ssing"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ssings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("ulting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ving"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("vings"))
                    { originalWord = replaceFirst(word, "ings", "e"); }
                    else if (word.EndsWith("eading"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("eadings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("oading"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("oadings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("eding"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("edings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("dding"))
                    { originalWord = remove(word, "ding"); }
                    else if (word.EndsWith("ddings"))
                    { originalWord = remove(word, "dings"); }
                    else if (word.EndsWith("lding"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ldings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("rding"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("rdings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("nding"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ndings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("ding"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("dings"))
                    { originalWord = replaceFirst(word, "ings", "e"); }
                    else if (word.EndsWith("lling"))
                    { originalWord = remove(word, "ling"); }
                    else if (word.EndsWith("llings"))
                    { originalWord = remove(word, "lings"); }
                    else if (word.EndsWith("ealing"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ealings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("oling"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("olings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("ailing"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ailings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("eling"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("elings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("ling"))
                    {
                        // Reached only after the "lling", "ealing", "oling", "ailing" and "eling"
                        // branches, so the "e" is restored only for other "-ling" words:
                        // "handling" becomes "handl" and then "handle".
                        originalWord = remove(word, "ing");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("lings"))
                    {
                        // Plural counterpart of the branch above: "couplings" becomes "coupl" and
                        // then "couple".
                        originalWord = remove(word, "ings");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("nged"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("gged"))
                    { originalWord = remove(word, "ged"); }
                    else if (word.EndsWith("ged"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("mming"))
                    { originalWord = remove(word, "ming"); }
                    else if (word.EndsWith("mmings"))
                    { originalWord = remove(word, "mings"); }
                    else if (word.EndsWith("rming"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("lming"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ming"))
                    {
                        // Doubled and consonant-led cases come first, so "swimming" has already
                        // become "swim"; other "-ming" words such as "coming" become "come".
                        originalWord = remove(word, "ing");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("mings"))
                    {
                        originalWord = remove(word, "ings");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("nging"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ngings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("gging"))
                    { originalWord = remove(word, "ging"); }
                    else if (word.EndsWith("ggings"))
                    { originalWord = remove(word, "gings"); }
                    else if (word.EndsWith("ging"))
                    {
                        // "logging" was already cut to "log" by the "gging" branch; a remaining
                        // "-ging" word such as "managing" becomes "manage".
                        originalWord = remove(word, "ing");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("gings"))
                    {
                        originalWord = remove(word, "ings");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("aning"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ening"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("gning"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("nning"))
                    { originalWord = remove(word, "ning"); }
                    else if (word.EndsWith("oning"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("rning"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ning"))
                    {
                        // Runs after the "aning", "ening", "gning", "nning", "oning" and "rning"
                        // cases, which keep the bare stem ("running" becomes "run", "learning"
                        // becomes "learn"); here "combining" becomes "combine".
                        originalWord = remove(word, "ing");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("sting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("stings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("eting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("etings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("pting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("nting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ntings"))
                    { originalWord = remove(word, "ings"); }
                    else if (word.EndsWith("cting"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ting"))
                    {
                        // The "sting", "eting", "pting", "nting" and "cting" branches above keep
                        // "testing", "meeting", "accepting", "printing" and "selecting" free of an
                        // added "e". Other "-ting" words get one, so "writing" becomes "write".
                        originalWord = remove(word, "ing");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("tings"))
                    {
                        // Plural "-tings" words not caught by the "ttings", "stings", "etings" or
                        // "ntings" branches get the same "e", so "writings" becomes "write".
                        originalWord = remove(word, "ings");
                        originalWord += "e";
                    }
                    else if (word.EndsWith("ssed"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("les"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("tes"))
                    { originalWord = remove(word, "s"); }
                    else if (word.EndsWith("zed"))
                    { originalWord = remove(word, "d"); }
                    else if (word.EndsWith("lled"))
                    { originalWord = remove(word, "ed"); }
                    else if (word.EndsWith("iring"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("irings"))
                    { originalWord = replaceFirst(word, "ings", "e"); }
                    else if (word.EndsWith("uring"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("urings"))
                    { originalWord = replaceFirst(word, "ings", "e"); }
                    else if (word.EndsWith("ncing"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("ncings"))
                    { originalWord = replaceFirst(word, "ings", "e"); }
                    else if (word.EndsWith("zing"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("sing"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (word.EndsWith("sings"))
                    { originalWord = replaceFirst(word, "ings", "e"); }
                    else if (word.EndsWith("lling"))
                    { originalWord = remove(word, "ing"); }
                    else if (word.EndsWith("ied"))
                    { originalWord = replaceFirst(word, "ied", "y"); }
                    else if (word.EndsWith("ating"))
                    { originalWord = replaceFirst(word, "ing", "e"); }
                    else if (!word.EndsWith("thing"))
                    {
                        // Words ending in "thing", such as "something", skip this block and keep
                        // their form, while "things" only loses its "s". Other "-ing" and "-ings"
                        // words with at least two word characters before the ending go to rule58,
                        // so "ring" is left alone. Later branches turn "cities" into "city",
                        // "knives" into "knife" and "boxes" into "box". The final test drops a
                        // plain "s" ("cats" becomes "cat") except after "ous", "ums" or "us", as
                        // in "famous".
                        if (word.EndsWith("things"))
                        { originalWord = remove(word, "s"); }
                        else if (Regex.IsMatch(word, ".*\\w\\wings?$"))
                        { originalWord = rule58(word); }

                        else if (word.EndsWith("ies"))
                        { originalWord = replaceFirst(word, "ies", "y"); }
                        else if (word.EndsWith("ves"))
                        { originalWord = replaceFirst(word, "ves", "fe"); }
                        else if (word.EndsWith("ves"))
                        { originalWord = remove(word, "s"); }

                        else if (word.EndsWith("aped"))
                        { originalWord = remove(word, "d"); }
                        else if (word.EndsWith("uded"))
                        { originalWord = remove(word, "d"); }
                        else if (word.EndsWith("oded"))
                        { originalWord = remove(word, "d"); }
                        else if (word.EndsWith("ated"))
                        { originalWord = remove(word, "d"); }
                        //need to check for doubling if word ends in 'ed'
                        else if (Regex.IsMatch(word, ".*\\w\\weds?$"))
                        { originalWord = rule62(word); }

                        else if (word.EndsWith("pes"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("mes"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("ones"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("izes"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("ures"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("ines"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("ides"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("ges"))
                        { originalWord = remove(word, "s"); }
                        else if (word.EndsWith("es"))
                        { originalWord = remove(word, "es"); }
                        else if (word.EndsWith("is"))
                        { originalWord = replaceFirst(word, "is", "e"); }
                        else if (!word.EndsWith("ous") &&
                                 !word.EndsWith("ums") &&
                                 !word.EndsWith("us") &&
                                 word.EndsWith("s"))
                        { originalWord = remove(word, "s"); }
                    }
                }
                // When no rule matched, originalWord still equals the input, as for "ring",
                // "famous" or "class".
                return formatResult(originalWord);
            }
            catch (Exception ex)
            {
                // Logged through the shared Txt helper; the input is then returned so callers
                // still get one entry.
                DORDANOR.data.Txt.logException(ex);
                return formatResult(word);
            }
        }


        /// <summary>
        /// Handles "-ing" and "-ings": "hopping" drops "ing" to become "hopp", then one "p" to
        /// become "hop".
        /// </summary>
        private string rule58(string word)
        {
            string r = "ing";
            return stemWithDuplicateCharacterCheck(word, r);
        }

        /// <summary>
        /// Same for "-ed" and "-eds": "stopped" drops "ed" to become "stopp", then one "p" to
        /// become "stop".
        /// </summary>
        private string rule62(string word)
        {
            string r = "ed";
            return stemWithDuplicateCharacterCheck(word, r);
        }

        /// <summary>
        /// Callers have already matched the ending with a regex. When the word ends in "s", the
        /// suffix grows by one character so the plural is cut too. The doubled-letter test compares
        /// the last two characters after the cut and matches any repeated word character, letter or
        /// digit.
        /// </summary>
        private string stemWithDuplicateCharacterCheck(string word, string suffix)
        {
            if (word.EndsWith("s"))
            {
                suffix += "s";
            }
            string originalWord = remove(word, suffix);
            // check if last two letters are duplicates, remove 1
            if (Regex.IsMatch(originalWord, ".*(\\w)\\1$"))
            {
                // remove reads only the length of ".", so exactly one character is dropped.
                originalWord = remove(originalWord, ".");
            }
            return originalWord;
        }

        /// <summary>
        /// Cuts suffix.Length characters from the end without checking that they equal suffix, so
        /// callers test with EndsWith or a regex first. A suffix longer than word makes Substring
        /// throw ArgumentOutOfRangeException, which the catch in Process turns into the unchanged
        /// input.
        /// </summary>
        private string remove(string word, string suffix)
        {
            return word.Substring(0, word.Length - suffix.Length);
        }

        /// <summary>
        /// String.Equals here is ordinal and case-sensitive, so capitalised forms such as "This"
        /// are not caught.
        /// </summary>
        private bool isProblemWord(string word)
        {
            if (word.Equals("is") || word.Equals("as") || word.Equals("this") ||
                word.Equals("has") || word.Equals("was") || word.Equals("during"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// oldValue is compiled as a regular expression, and only its leftmost match is replaced,
        /// which need not be at the end of the word; "requiring" has a single "ing" and becomes
        /// "require". Every pattern passed in this class is plain letters, so no character carries
        /// regex meaning.
        /// </summary>
        public string replaceFirst(string input, string oldValue, string newValue)
        {
            Regex regEx = new Regex(oldValue);
            return regEx.Replace(input, newValue, 1);
        }

        /// <summary>
        /// Each Process return goes through here, so an English result always holds exactly one
        /// entry.
        /// </summary>
        public List<string> formatResult(string txt)
        {
            return new List<string> { txt };
        }
    }
}
