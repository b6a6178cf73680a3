namespace DORDANOR.data.course.items
{
    public static class ItemTag
    {
        public static string ToString(ITEM_TAG tag)
        {
            switch (tag)
            {
                case ITEM_TAG.LESSON:       return "lesson";
                case ITEM_TAG.UNIT:         return "unit";
                case ITEM_TAG.EXAM:         return "exam";
                case ITEM_TAG.GRAMMAR:      return "grammar";
                case ITEM_TAG.MOVIE:        return "movie";
                case ITEM_TAG.VOCABULARY:   return "vocabulary";
                case ITEM_TAG.TRIVIA:       return "trivia";
                case ITEM_TAG.GAME:         return "game";
                case ITEM_TAG.WRITING:      return "writing";
                case ITEM_TAG.SPEAKING:     return "speaking";
                case ITEM_TAG.READING:      return "reading";
                case ITEM_TAG.LISTENING:    return "listening";
                case ITEM_TAG.SWEARWORD:    return "swearword";
                case ITEM_TAG.YLE_GRAMMAR:  return "yle-grammar";
                default:                    return "undefined";
            }
        }


        public static ITEM_TAG FromString(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return ITEM_TAG.UNDEFINED;

            switch (tag.Trim().ToLower())
            {
                case "lesson":      return ITEM_TAG.LESSON;
                case "unit":        return ITEM_TAG.UNIT;
                case "exam":        return ITEM_TAG.EXAM;
                case "grammar":     return ITEM_TAG.GRAMMAR;
                case "movie":       return ITEM_TAG.MOVIE;
                case "vocabulary":  return ITEM_TAG.VOCABULARY;
                case "trivia":      return ITEM_TAG.TRIVIA;
                case "game":        return ITEM_TAG.GAME;
                case "writing":     return ITEM_TAG.WRITING;
                case "speaking":    return ITEM_TAG.SPEAKING;
                case "reading":     return ITEM_TAG.READING;
                case "listening":   return ITEM_TAG.LISTENING;
                case "swearword":   return ITEM_TAG.SWEARWORD;
                case "yle-grammar": return ITEM_TAG.YLE_GRAMMAR;
            }
            return ITEM_TAG.UNDEFINED;
        }
    }
}
