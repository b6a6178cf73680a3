/*
 * Creates stemmers through the factory, one per language, and caches them. The cache is guarded by
 * its lock, so concurrent callers share one instance per language.
 */
using System.Collections;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Search
{
    public class StemmerController : Controller
    {
        private Dictionary<string, IStemmer> cache;

        public StemmerController(MainController ctrl) : base(ctrl)
        {
            this.cache = new Dictionary<string, IStemmer>();
        }

		public override void SwitchUser(int userId)
		{
			this.userId = userId;
		}

		public IStemmer GetStemmer(string language)
        {
            if (string.IsNullOrEmpty(language))
                return null;
            
            lock(((ICollection)cache).SyncRoot)
            {
                if (cache.ContainsKey(language))
                    return cache[language];

                IStemmer stemmer = StemmerFactory.Create(ctrl.ResourceFiles, language);
                // A null from the factory is not cached, so an unsupported language is retried on
                // every call. A null or empty language returns null before locking.
                if (stemmer != null)
                    cache.Add(language, stemmer);
                return stemmer;
            }
        }
    }
}
