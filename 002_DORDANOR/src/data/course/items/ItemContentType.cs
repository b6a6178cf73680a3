namespace DORDANOR.data.course.items
{
    public static class ItemContentType
    {
        public static string ToString(CONTENT_TYPE type)
        {
            switch (type)
            {
                case CONTENT_TYPE.HTML5:                return "html5";
                case CONTENT_TYPE.INTERACTIVE_VIDEO:    return "interactive-video";
                case CONTENT_TYPE.JSON:                 return "json";
                default:                                return "smxml";
            }
        }


        public static CONTENT_TYPE FromString(string type)
        {
            if (string.IsNullOrEmpty(type))
                return CONTENT_TYPE.SMXML;

            switch (type.Trim().ToLower())
            {
                case "html5":               return CONTENT_TYPE.HTML5;
                case "interactive-video":   return CONTENT_TYPE.INTERACTIVE_VIDEO;
                case "json":                return CONTENT_TYPE.JSON;
            }
            return CONTENT_TYPE.SMXML;
        }
    }
}
