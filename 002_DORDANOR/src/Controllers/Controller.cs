
namespace DORDANOR.Controllers {
    /// <summary>
    /// Backed by short; UNDEFINED is 0, the default for an unset field.
    /// </summary>
    public enum URL_ZONE : short {
        UNDEFINED     = 0x000,
        WORLD         = 0x001,
        WORLD_TEST    = 0x002,
        CHINA         = 0x003
    }

    /// <summary>
    /// Backed by short; the zero value UNDEFINED means no update state has been set yet.
    /// </summary>
    public enum UPDATE_STATUS : short {
        UNDEFINED   = 0x000,
        DOWNLOADING = 0x001,
        COMPLETED   = 0x002,
        ERROR       = 0x003
    }

    /// <summary>
    /// Base of the sub-controllers: holds the main controller and the current user's id.
    /// </summary>
    public abstract class Controller {
        protected MainController ctrl;
        protected int userId;

        protected Controller(MainController ctrl) {
            this.ctrl = ctrl;
        }

        public virtual void SwitchUser(int userId) {
            this.userId = userId;
        }
    }
}
