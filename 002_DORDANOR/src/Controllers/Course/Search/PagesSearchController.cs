/*
 * Base for the course page searches. It holds a stemmer controller tied to the same user and
 * supplies the text matchers that subclasses call for each page field and search term. Each
 * matcher strips anything that looks like a tag. It then tests the term in one of three ways,
 * depending on the flags: as a whole word with a word-boundary regex, as an exact substring, or as
 * a lowercase substring.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

using DORDANOR.Model.Databases;
using DORDANOR.Utils.ExtensionMethods;

namespace DORDANOR.Controllers.Course.Search
{
    public abstract class PagesSearchController : Controller
    {
        protected StemmerController stemmerCtrl;


        protected PagesSearchController(MainController ctrl) : base(ctrl)
        {
            this.stemmerCtrl = new StemmerController(ctrl);
        }

		/// <summary>
		/// Keeps the stemmer controller on the same user as this controller.
		/// </summary>
		public override void SwitchUser(int userId)
		{
			this.userId = userId;
			this.stemmerCtrl.SwitchUser(userId);
		}

		public abstract JPagesSearch Search(int userId, int courseId, string phrase, int limit, int offset, string lang, bool matchcase, bool wholewords);

        protected bool searchInXmlContent(string text, string searchPhrase, bool matchcase, bool wholeWords)
        {
            // An empty text or term never matches.
            if (text == string.Empty || searchPhrase == string.Empty)
                return false;
            text = Regex.Replace(text, @"<.*?>", string.Empty);
            // The term is regex-escaped, so a term such as "a.b" matches its dot literally between
            // word boundaries.
            if (wholeWords)
                return Regex.IsMatch(text, @"\b" + Regex.Escape(searchPhrase) + @"\b", matchcase ? RegexOptions.None : RegexOptions.IgnoreCase);
            if (matchcase)
                return text.Contains(searchPhrase);
            return text.ToLower().Contains(searchPhrase.ToLower());
        }

        protected bool searchInJsonContent(string text, string searchPhrase, bool matchcase, bool wholeWords)
        {
            if (text == string.Empty || searchPhrase == string.Empty)
                return false;

            // Only text that begins exactly with {"content":" is searched, and only up to the next
            // double quote. The captured value needs at least two characters, otherwise the field
            // does not match.
            Match match = Regex.Match(text, @"^{""content"":""(.[^""]+)""");
            if (!match.Success)
                return false;

            text = Regex.Replace(match.Groups[1].Value, @"<.*?>", string.Empty);
            // Entities are decoded after tags are stripped, so an encoded "&lt;b&gt;" stays in the
            // searched text as "<b>".
            text = WebUtility.HtmlDecode(text);

            if (wholeWords)
                return Regex.IsMatch(text, @"\b" + Regex.Escape(searchPhrase) + @"\b", matchcase ? RegexOptions.None : RegexOptions.IgnoreCase);
            if (matchcase)
                return text.Contains(searchPhrase);
            return text.ToLower().Contains(searchPhrase.ToLower());
        }

        protected bool searchInNoteContent(string text, string searchPhrase, bool matchcase, bool wholeWords)
        {
            if (text == string.Empty || searchPhrase == string.Empty)
                return false;
            // Notes are handled as markup: tags are removed and entities decoded before matching.
            text = Regex.Replace(text, @"<.*?>", string.Empty);
            text = WebUtility.HtmlDecode(text);
            if (wholeWords)
                return Regex.IsMatch(text, @"\b" + Regex.Escape(searchPhrase) + @"\b", matchcase ? RegexOptions.None : RegexOptions.IgnoreCase);
            if (matchcase)
                return text.Contains(searchPhrase);
            return text.ToLower().Contains(searchPhrase.ToLower()); 
        }

        /// <summary>
        /// Returns an empty string for null or empty input instead of passing it to the extension
        /// method.
        /// </summary>
        protected string stripAccents(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return text.ExRemoveAccents();
        }
    }
}
