/*
 * Declares what controllers can ask of the main window: full screen, cookies for single sign-on,
 * exit, a directory picker, navigation and JavaScript calls.
 */
namespace DORDANOR.View {
    public interface IMainView {

        // basics

        void SwitchFullScreen();

        // SSO methods

        void AddCookie( string host, string path, string name, string value, bool isSecure, bool isHttpOnly, bool isSession, long expiry );
        void RemoveCookie( string host, string path, string name, bool blocked );

        void Exit();

        string BrowseDirectory( string selectedDir, string description );

        void Navigate( string url );
        void EvaluateJavaScript( string method );
    }
}
