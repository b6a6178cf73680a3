using DORDANOR.Utils.Converters;

namespace DORDANOR.data.course.items
{
    public static class ItemType
    {
        public static string ToString(ITEM_TYPE type)
        {
            return EnumStringConverter.ToString(type);
        }


        public static ITEM_TYPE FromString(string type)
        {
            // Surrounding spaces are trimmed. Unknown or null text gives the zero value.
            return EnumStringConverter.FromString<ITEM_TYPE>(type?.Trim());
        }
    }
}
