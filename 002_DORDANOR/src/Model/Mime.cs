using System.Web;

namespace DORDANOR.Model {
    public static class Mime {
        /// <summary>
        /// The bare media type for the file extension of the path or URL, from the framework's table.
        /// </summary>
        public static string GetContentType( string path ) {
            return MimeMapping.GetMimeMapping( path );
        }
    }
}
