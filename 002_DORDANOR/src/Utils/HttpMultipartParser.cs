using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DORDANOR.Utils {
    /// <summary>
    /// Reads a whole multipart/form-data body. The first line of the body is taken as the
    /// boundary. One part named fileFieldName gives Filename and FileContents, the other parts
    /// go into Parameters.
    /// </summary>
    public class HttpMultipartParser {
        public bool Success { get; private set; }
        /// <summary>
        /// A missing field gives null.
        /// </summary>
        public NameValueCollection Parameters { get; } = new NameValueCollection();
        public string Filename { get; private set; }
        public byte[] FileContents { get; private set; }

        public HttpMultipartParser( Stream input, string fileFieldName ) {
            byte[] data;
            using ( MemoryStream ms = new MemoryStream() ) {
                input.CopyTo( ms );
                data = ms.ToArray();
            }

            int lineEnd = indexOf( data, Encoding.ASCII.GetBytes( "\r\n" ), 0 );
            if ( lineEnd <= 0 ) return;
            byte[] delimiter = Encoding.ASCII.GetBytes( "\r\n" + Encoding.ASCII.GetString( data, 0, lineEnd ) );
            byte[] headersEnd = Encoding.ASCII.GetBytes( "\r\n\r\n" );

            int pos = lineEnd + 2;
            while ( true ) {
                int headEnd = indexOf( data, headersEnd, pos );
                if ( headEnd < 0 ) break;
                int start = headEnd + 4;
                int end = indexOf( data, delimiter, start );
                if ( end < 0 ) break;

                string headers = Encoding.UTF8.GetString( data, pos, headEnd - pos );
                string name = headerValue( headers, "name" );
                string filename = headerValue( headers, "filename" );
                if ( name == fileFieldName && filename != null ) {
                    Filename = filename;
                    FileContents = new byte[end - start];
                    Array.Copy( data, start, FileContents, 0, end - start );
                    Success = true;
                }
                else if ( name != null ) {
                    Parameters.Add( name, Encoding.UTF8.GetString( data, start, end - start ) );
                }
                // After the delimiter comes "\r\n" before the next part, or "--" at the end.
                pos = end + delimiter.Length + 2;
            }
        }

        /// <summary>
        /// A Content-Disposition value, quoted or not; null when absent.
        /// </summary>
        private static string headerValue( string headers, string key ) {
            Match m = Regex.Match( headers, "\\b" + key + "=(?:\"(.*?)\"|([^;\\s]+))" );
            return m.Success ? m.Groups[1].Value + m.Groups[2].Value : null;
        }

        private static int indexOf( byte[] data, byte[] pattern, int from ) {
            for ( int i = from; i <= data.Length - pattern.Length; i++ ) {
                int j = 0;
                while ( j < pattern.Length && data[i + j] == pattern[j] ) j++;
                if ( j == pattern.Length ) return i;
            }
            return -1;
        }
    }
}
