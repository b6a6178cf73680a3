using DORDANOR.Utils.Converters;

namespace DORDANOR.data.course.items
{
    public static class ItemContentType
    {
        public static string ToString(CONTENT_TYPE type)
        {
            return EnumStringConverter.ToString(type);
        }


        public static CONTENT_TYPE FromString(string type)
        {
            // Surrounding spaces are trimmed. Unknown or null text gives the zero value.
            return EnumStringConverter.FromString<CONTENT_TYPE>(type?.Trim());
        }
    }
}
