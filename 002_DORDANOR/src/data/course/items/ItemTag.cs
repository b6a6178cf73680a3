using DORDANOR.Utils.Converters;

namespace DORDANOR.data.course.items
{
    public static class ItemTag
    {
        public static string ToString(ITEM_TAG tag)
        {
            return EnumStringConverter.ToString(tag);
        }


        public static ITEM_TAG FromString(string tag)
        {
            // Surrounding spaces are trimmed. Unknown or null text gives the zero value.
            return EnumStringConverter.FromString<ITEM_TAG>(tag?.Trim());
        }
    }
}
