/*
 * Searches the pages of a public course for a user and returns page numbers with their keywords
 * and tree positions. The phrase and its stems are matched against page keywords, question, answer
 * and the user's note. Page fields are searched as markup with tags stripped, unlike the private
 * and knowledge-base searches, which read a JSON content field. Within each term's results, pages
 * whose keywords contain the term as a whole word are moved to the front. Otherwise the flow,
 * pagination and counting match the other page searches.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

using DORDANOR.Model.Databases;

using stringExt = DORDANOR.Utils.ExtensionMethods.StringExtensions;

namespace DORDANOR.Controllers.Course.Search
{
    public class PublicCoursePagesSearchController : PagesSearchController
    {
        public PublicCoursePagesSearchController(MainController ctrl) : base(ctrl) { }

		public override void SwitchUser(int userId)
		{
			base.SwitchUser(userId);
		}

		public override JPagesSearch Search(int userId, int courseId, string phrase, int limit, int offset, string lang, bool matchcase, bool wholewords)
        {
            JPagesSearch result = new JPagesSearch();
            if (string.IsNullOrEmpty(phrase))
                return result;
            if (limit < 0)
                limit = 0;
            if (offset < 0)
                offset = 0;

            // Terms are the full phrase followed by distinct stems; a phrase with two new stems
            // gives three terms, tested in that order for every row.
            List<string> words = new List<string>() { phrase };
            IStemmer stemmer = stemmerCtrl.GetStemmer(lang);
            if (stemmer != null)
            {
                foreach(string word in stemmer.Process(phrase))
                    if (!words.Contains(word))
                        words.Add(word);
            }

            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery(
                  "SELECT P.Number, P.Keywords, PC.Question, PC.Answer, IFNULL(N.Content, ''), TN.LT, TN.RT "
				+ "FROM   LearnedCourses LC, Pages P, PagesContent PC, TreeNodes TN "
				+ "  LEFT  JOIN Notes N ON N.UserId = LC.UserId AND N.CourseId = LC.CourseId AND N.PageNumber = P.Number "
				+ "WHERE  LC.UserId = $UserId "
				+ "   AND LC.CourseId = $CourseId "
				+ "   AND P.CourseId = LC.CourseId "
				+ "   AND NOT P.Disabled "
				+ "   AND PC.CourseId = P.CourseId "
				+ "   AND PC.PageNumber = P.Number "
				+ "   AND TN.CourseId = PC.CourseId "
				+ "   AND TN.PageNumber = PC.PageNumber "
				+ "   AND TN.TreeNumber = LC.TreeNumber "
			);
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);

            Dictionary<string, List<JPageSearch>> results = new Dictionary<string, List<JPageSearch>>();
            foreach (string word in words)
                results[word] = new List<JPageSearch>();
            
            HashSet<int> pages = new HashSet<int>();
            using (IDataReader dr = db.ExecuteReader())
            {
                while (dr.Read())
                {
                    // Column indexes follow the SELECT list: number, keywords, question, answer,
                    // note, then LT and RT.
                    int pageNo = dr.GetInt32(0);
                    string keywords = dr.GetString(1);
                    string question = dr.GetString(2);
                    string answer = dr.GetString(3);
                    string notes = dr.GetString(4);

                    foreach (string word in words)
                    {
                        // Keywords go through the same tag-stripping matcher as question and
                        // answer, without entity decoding.
                        bool kmatch = searchInXmlContent(keywords, word, matchcase, wholewords);
                        bool qmatch = searchInXmlContent(question, word, matchcase, wholewords);
                        bool amatch = searchInXmlContent(answer, word, matchcase, wholewords);
						bool nmatch = searchInNoteContent(notes, word, matchcase, wholewords);

						if (kmatch || qmatch || amatch || nmatch)
                        {
                            if (!pages.Contains(pageNo))
                            {
                                if (limit == 0 || (pages.Count >= offset && pages.Count < offset + limit))
                                {
                                    JPageSearch p = new JPageSearch();
                                    p.number = pageNo;
                                    p.keywords = keywords;
                                    p.lt = dr.GetInt32(5);
                                    p.rt = dr.GetInt32(6);
                                    // A keyword hit that is also a whole-word hit is inserted at
                                    // the front of this term's list. So for the term "art", a page
                                    // with keyword "art" ranks before one with "artist", which
                                    // only matched as a substring. Several front-placed pages end
                                    // up in reverse row order, and when wholewords is already set,
                                    // both tests agree.
                                    if (kmatch && searchInXmlContent(keywords, word, matchcase, true))
                                        results[word].Insert(0, p);
                                    else
                                        results[word].Add(p);
                                }
                                // Recorded even outside the window, so offsets count every match
                                // and the total stays complete.
                                pages.Add(pageNo);
                            }
                        }
                    }
                }
            }
            db.Close();

            result.count = pages.Count;
            result.stemmedWords = words;
            foreach (var r in results)
                result.pages.AddRange(r.Value);
            
            return result;
        }
    }
}
