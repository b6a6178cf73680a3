namespace DORDANOR.data.course.items
{
    public static class ItemLevel
    {
        public static string ToString(ITEM_LEVEL level)
        {
            switch (level)
            {
                case ITEM_LEVEL.A1:     return "a1";
                case ITEM_LEVEL.A2:     return "a2";
                case ITEM_LEVEL.B1:     return "b1";
                case ITEM_LEVEL.B2:     return "b2";
                case ITEM_LEVEL.C1:     return "c1";
                case ITEM_LEVEL.C2:     return "c2";
                default:                return "undefined";
            }
        }


        public static ITEM_LEVEL FromString(string level)
        {
            if (string.IsNullOrEmpty(level))
                return ITEM_LEVEL.UNDEFINED;

            switch (level.Trim().ToLower())
            {
                case "a1":  return ITEM_LEVEL.A1;
                case "a2":  return ITEM_LEVEL.A2;
                case "b1":  return ITEM_LEVEL.B1;
                case "b2":  return ITEM_LEVEL.B2;
                case "c1":  return ITEM_LEVEL.C1;
                case "c2":  return ITEM_LEVEL.C2;
            }
            return ITEM_LEVEL.UNDEFINED;
        }
    }
}
