using DORDANOR.Utils.Converters;

namespace DORDANOR.data.course.items
{
    public static class ItemLevel
    {
        public static string ToString(ITEM_LEVEL level)
        {
            return EnumStringConverter.ToString(level);
        }


        public static ITEM_LEVEL FromString(string level)
        {
            // Surrounding spaces are trimmed. Unknown or null text gives the zero value.
            return EnumStringConverter.FromString<ITEM_LEVEL>(level?.Trim());
        }
    }
}
