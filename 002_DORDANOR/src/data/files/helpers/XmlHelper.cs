using System.Security;

namespace DORDANOR.data.files.helpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// Escapes &amp; &lt; &gt; " and ' for use in XML text and attribute values.
        /// </summary>
        public static string escapeEntities(string s)
        {
            return SecurityElement.Escape(s);
        }
    }
}
