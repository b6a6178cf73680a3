/*
 * Picks a stemmer for a language code, compared in lower case, and builds a new one on every call
 * with the given resource controller.
 */
namespace DORDANOR.Controllers.Course.Search
{
    public static class StemmerFactory
    {
        public static IStemmer Create(ResourceFilesController ctrl, string language)
        {
            // Null, empty and unknown codes yield null, so callers must check the result.
            if (string.IsNullOrEmpty(language)) return null;
            switch (language.ToLower())
            {
                case "en":
                    return new StemEnglish(ctrl);
                case "de":
                    return new StemGerman(ctrl);
                case "es":
                    return new StemSpanish(ctrl);
                case "fr":
                    return new StemFrench(ctrl);
                default:
                    return null;
            }
        }
    }
}
