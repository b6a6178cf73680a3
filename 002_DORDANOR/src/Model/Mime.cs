using System.IO;

namespace DORDANOR.Model {
    public static class Mime {
        /// <summary>
        /// The bare media type for the file extension of the path or URL.
        /// </summary>
        public static string GetContentType( string path ) {
            switch ( Path.GetExtension( path ).ToLowerInvariant() ) {
                case ".htm":
                case ".html": return "text/html";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".json": return "application/json";
                case ".xml": return "text/xml";
                case ".txt": return "text/plain";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".svg": return "image/svg+xml";
                case ".ico": return "image/x-icon";
                case ".mp3": return "audio/mpeg";
                case ".mp4": return "video/mp4";
                case ".woff": return "font/woff";
                case ".woff2": return "font/woff2";
                default: return "application/octet-stream";
            }
        }
    }
}
