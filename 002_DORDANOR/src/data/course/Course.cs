/*
 * Defines the numeric codes for course kinds, course file kinds, table-of-contents kinds and
 * course sorting.
 */
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Network;
using DORDANOR.Utils.Security;
using DORDANOR.Utils.Tools;
using DORDANOR.View.Gui.Forms;
using DORDANOR.data.course.items;

namespace DORDANOR.data.course {
    /// <summary>
    /// Value 3 is not assigned: MOVIE is 2 and BASE is 4, so a stored 3 casts to an unnamed value.
    /// </summary>
    public enum COURSE_TYPE : short {
        REGULAR                   = 0x000,
        VOCABULARY                = 0x001,
        MOVIE                     = 0x002,
        BASE                      = 0x004,
        IMMERSED                  = 0x005,
        YLE                       = 0x006,
        JUNIOR                    = 0x007,
        PLACEMENT_TEST_YLE        = 0x008,
        HELLO                     = 0x009
    }

    /// <summary>
    /// Codes run without gaps from 0 to 0x0C, so 0x0A is MOVIE and 0x0C is LOGO.
    /// </summary>
    public enum COURSE_FILE_TYPE : short {
        UNDEFINED          = 0x000,
        RIBBON             = 0x001,
        MISC               = 0x002,
        PAGE_MEDIA         = 0x003,
        PAGE_MOVIE         = 0x004,
        PAGE_SUBTITLE      = 0x005,
        PAGE_POSTER        = 0x006,
        PAGE_BACKGROUND    = 0x007,
        HTML5              = 0x008,
        NOTE_MEDIA         = 0x009,
        MOVIE              = 0x00A,
        HTML5_CONTENT      = 0x00B,
        LOGO               = 0x00C
    }

    public enum TOC_TYPE : short {
        REGULAR       = 0x000,
        VOCABULARY    = 0x001,
        GRAMMAR       = 0x002,
        MOVIES        = 0x003,
        CATEGORY      = 0x004,
        FREQUENCY     = 0x005,
        ALPHABETIC    = 0x006
    }
    /// <summary>
    /// Unlike the other enums here, this one keeps the default int type, so it takes four bytes
    /// when stored.
    /// </summary>
    public enum COURSE_SORTING {
        DEFAULT        = 0x00000,
        CATEGORY       = 0x00001,
        FREQUENCY      = 0x00002,
        ALPHABETICALLY = 0x00003
    }

}
