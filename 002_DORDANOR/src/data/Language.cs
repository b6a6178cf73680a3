namespace DORDANOR.data
{
    /// <summary>
    /// Language codes (ISO 639-1) and the int ids the database stores for them. The id is the
    /// position in CODES, so codes are only ever appended; 0 is no or an unknown language.
    /// </summary>
    public static class Language
    {
        private static readonly string[] CODES =
        {
            "", "en", "de", "es", "fr", "it", "pl", "ru", "zh", "ja", "pt", "nl", "cs", "sk", "uk", "hu", "ro", "bg",
            "hr", "sr", "sl", "lt", "lv", "et", "fi", "sv", "da", "no", "el", "tr", "ar", "he", "ko", "vi", "th", "id", "hi"
        };

        /// <summary>
        /// An id outside the table (as -1, unset) gives "".
        /// </summary>
        public static string ToString(int languageId)
        {
            return languageId > 0 && languageId < CODES.Length ? CODES[languageId] : string.Empty;
        }

        /// <summary>
        /// Matching ignores case; null, "" and unknown codes give 0.
        /// </summary>
        public static int FromString(string code)
        {
            int id = System.Array.IndexOf(CODES, (code ?? string.Empty).Trim().ToLowerInvariant());
            return id > 0 ? id : 0;
        }
    }
}
