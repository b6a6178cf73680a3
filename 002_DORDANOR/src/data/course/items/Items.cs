/*
 * Defines codes for item content formats, item types, language levels and item tags.
 */
namespace DORDANOR.data.course.items {

    public enum CONTENT_TYPE : short {
        SMXML            = 0x00,
        HTML5            = 0x01,
        INTERACTIVE_VIDEO= 0x02,
        JSON             = 0x03,
    }

    /// <summary>
    /// Values are sparse: 0, 1, 5, 7, 9, 0x0B and 0x10; 0x10 is 16, not 10.
    /// </summary>
    public enum ITEM_TYPE : short {
        EXERCISE_REPEATIBLE         = 0x000,
        EXERCISE_ONCE               = 0x001,

        PRESENTATION                = 0x005,

        EXAM_DEFINITION             = 0x007,
        EXAM_TEST                   = 0x009,
        EXAM_PRESENTATION           = 0x00B,

        EXAM_GROUP                  = 0x010
    }

    /// <summary>
    /// A1 to C2 run from 1 to 6 in level order, so comparing the numbers compares levels; UNDEFINED
    /// is 0 and sorts below A1.
    /// </summary>
    public enum ITEM_LEVEL : short {
        UNDEFINED   = 0x0000,
        A1          = 0x0001,
        A2          = 0x0002,
        B1          = 0x0003,
        B2          = 0x0004,
        C1          = 0x0005,
        C2          = 0x0006
    }

    /// <summary>
    /// Tags run without gaps from 1 to 0x0E, which is 14.
    /// </summary>
    public enum ITEM_TAG : short {
        UNDEFINED    = 0x0000,
        LESSON       = 0x0001,
        UNIT         = 0x0002,
        EXAM         = 0x0003,
        GRAMMAR      = 0x0004,
        MOVIE        = 0x0005,
        VOCABULARY   = 0x0006,
        TRIVIA       = 0x0007,
        GAME         = 0x0008,
        WRITING      = 0x0009,
        SPEAKING     = 0x000A,
        READING      = 0x000B,
        LISTENING    = 0x000C,
        SWEARWORD    = 0x000D,
        YLE_GRAMMAR  = 0x000E,
    }
}
