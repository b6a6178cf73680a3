/*
 * Searches the question, answer and the user's note of every enabled page of a course the user has
 * learned. It returns page numbers with zero tree positions and no keywords. The phrase and any
 * stems from the language's stemmer become the search terms. Rows come from one query, and each
 * row is tested against each term, so a page is counted once and filed under the first term that
 * matches it. Pagination works on distinct matching pages, while the total count covers all of
 * them.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

using DORDANOR.Model.Databases;

using stringExt = DORDANOR.Utils.ExtensionMethods.StringExtensions;

namespace DORDANOR.Controllers.Course.Search
{
    public class KnowledgeBasePagesSearchController : PagesSearchController
    {
        public KnowledgeBasePagesSearchController(MainController ctrl) : base(ctrl) { }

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

            // The full phrase is always the first term. Stems are appended only when a stemmer
            // exists for the language and only if not already present, so a stem equal to the
            // phrase is not searched twice.
            List<string> words = new List<string>() { phrase };
            IStemmer stemmer = stemmerCtrl.GetStemmer(lang);
            if (stemmer != null)
            {
                foreach (string word in stemmer.Process(phrase))
                    if (!words.Contains(word))
                        words.Add(word);
            }

            IDatabaseProvider db = Database.GetProvider();
            // The left join keeps pages without a note, and IFNULL turns a missing note into an
            // empty string, so column 3 is never null.
            db.PrepareQuery(
              "SELECT P.Number, PC.Question, PC.Answer, IFNULL(N.Content, '') "
            + "FROM LearnedCourses LC, Pages P, PagesContent PC "
            + "  LEFT JOIN Notes N ON N.UserId = LC.UserId AND N.CourseId = LC.CourseId AND N.PageNumber = P.Number "
            + "WHERE LC.UserId = $UserId "
            + "  AND LC.CourseId = $CourseId "
            + "  AND P.CourseId = LC.CourseId "
			+ "	 AND NOT P.Disabled "
			+ "	 AND PC.CourseId = P.CourseId "
			+ "	 AND PC.PageNumber = P.Number "
            );
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);

            // Collects matches per term; the lists are concatenated into the result at the end.
            Dictionary<string, List<JPageSearch>> results = new Dictionary<string, List<JPageSearch>>();
            foreach (string word in words)
                results[word] = new List<JPageSearch>();
            
            HashSet<int> pages = new HashSet<int>();
            using (IDataReader dr = db.ExecuteReader())
            {
                while (dr.Read())
                {
                    int pageNo = dr.GetInt32(0);
                    string question = dr.GetString(1);
                    string answer = dr.GetString(2);
                    string notes = dr.GetString(3);

                    foreach (string word in words)
                    {
                        bool qmatch = searchInJsonContent(question, word, matchcase, wholewords);
                        bool amatch = searchInJsonContent(answer, word, matchcase, wholewords);
						bool nmatch = searchInNoteContent(notes, word, matchcase, wholewords);

						if (qmatch || amatch || nmatch)
                        {
                            if (!pages.Contains(pageNo))
                            {
                                // With a limit of zero every match is kept. Otherwise pages.Count
                                // is the zero-based index of this match, so with offset 10 and
                                // limit 5 only matches 10 to 14 are kept.
                                if (limit == 0 || (pages.Count >= offset && pages.Count < offset + limit))
                                {
                                    JPageSearch p = new JPageSearch();
                                    p.number = pageNo;
                                    p.keywords = string.Empty;
                                    p.lt = 0;
                                    p.rt = 0;
                                    results[word].Add(p);
                                }
                                // Added even when outside the window, so later rows keep their
                                // index and the final count stays the total.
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
