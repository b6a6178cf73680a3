namespace DORDANOR.data.course.items
{
    public static class ItemType
    {
        public static string ToString(ITEM_TYPE type)
        {
            switch (type)
            {
                case ITEM_TYPE.EXERCISE_ONCE:       return "exercise-once";
                case ITEM_TYPE.PRESENTATION:        return "presentation";
                case ITEM_TYPE.EXAM_DEFINITION:     return "exam-definition";
                case ITEM_TYPE.EXAM_TEST:           return "exam-test";
                case ITEM_TYPE.EXAM_PRESENTATION:   return "exam-presentation";
                case ITEM_TYPE.EXAM_GROUP:          return "exam-group";
                default:                            return "exercise-repeatible";
            }
        }


        public static ITEM_TYPE FromString(string type)
        {
            if (string.IsNullOrEmpty(type))
                return ITEM_TYPE.EXERCISE_REPEATIBLE;

            switch (type.Trim().ToLower())
            {
                case "exercise-once":       return ITEM_TYPE.EXERCISE_ONCE;
                case "presentation":        return ITEM_TYPE.PRESENTATION;
                case "exam-definition":     return ITEM_TYPE.EXAM_DEFINITION;
                case "exam-test":           return ITEM_TYPE.EXAM_TEST;
                case "exam-presentation":   return ITEM_TYPE.EXAM_PRESENTATION;
                case "exam-group":          return ITEM_TYPE.EXAM_GROUP;
            }
            return ITEM_TYPE.EXERCISE_REPEATIBLE;
        }
    }
}
