/*
 * Maps TOC_TYPE values to lowercase text keys and back, with REGULAR as the fallback in both
 * directions.
 */
namespace DORDANOR.data.course
{
    public static class TocType
    {
        /// <summary>
        /// Any value not listed, REGULAR included, becomes "regular".
        /// </summary>
        public static string ToString(TOC_TYPE type)
        {
            switch (type)
            {
                case TOC_TYPE.GRAMMAR:              return "grammar";
                case TOC_TYPE.VOCABULARY:           return "vocabulary";
                case TOC_TYPE.MOVIES:               return "movies";
                case TOC_TYPE.CATEGORY:             return "category-order";
                case TOC_TYPE.FREQUENCY:            return "frequency-order";
                case TOC_TYPE.ALPHABETIC:           return @"alphabetic-order";
                default:                            return @"regular";
            }
        }


        public static TOC_TYPE FromString(string type)
        {
            if (string.IsNullOrEmpty(type))
                return TOC_TYPE.REGULAR;

            // Trimming and lowercasing first makes " Grammar " map to GRAMMAR.
            switch (type.Trim().ToLower())
            {
                case "grammar":             return TOC_TYPE.GRAMMAR;
                case "vocabulary":          return TOC_TYPE.VOCABULARY;
                case "movies":              return TOC_TYPE.MOVIES;
                case "category-order":      return TOC_TYPE.CATEGORY;
                case "frequency-order":     return TOC_TYPE.FREQUENCY;
                case "alphabetic-order":    return TOC_TYPE.ALPHABETIC;
            }
            // Unmatched text such as "regular" or "foo" gives REGULAR, so FromString(ToString(x))
            // returns x for every listed value and for REGULAR.
            return TOC_TYPE.REGULAR;
        }
    }
}
