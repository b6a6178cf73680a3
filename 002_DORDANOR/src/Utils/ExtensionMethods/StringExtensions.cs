using System.Globalization;
using System.Text;

namespace DORDANOR.Utils.ExtensionMethods {
    public static class StringExtensions {
        /// <summary>
        /// Removes the diacritics ("é" gives "e"); letters that do not decompose, like "ß",
        /// stay as they are.
        /// </summary>
        public static string ExRemoveAccents(this string s) {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s.Normalize(NormalizationForm.FormD)) {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
