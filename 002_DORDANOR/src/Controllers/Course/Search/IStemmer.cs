/*
 * Declares stemming as one call that turns a single word into a list of strings.
 */
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Search {
    public interface IStemmer {
        List<string> Process( string word );
    }
}
